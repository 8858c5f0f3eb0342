using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Abstraction over a serial-style link. Every I/O operation has async and synchronous forms,
    /// and most also have a CancellationToken overload. Implementations raise PropertyChanged, for
    /// example for IsOpen.
    /// </summary>
    public interface ISerialPort : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when an open link drops without Close being called. Subscribers should treat the
        /// port as no longer usable.
        /// </summary>
        event EventHandler ConnectionLost;

        /// <summary>
        /// Indicates, whether the port has been opened.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Name of the port.
        /// </summary>
        string PortName { get; set; }

        /// <summary>
        /// Currently configured baudrate.
        /// </summary>
        int BaudRate { get; set; }

        /// <summary>
        /// Currently set read timeout.
        /// </summary>
        int ReadTimeout { get; set; }

        /// <summary>
        /// Currently set write timeout.
        /// </summary>
        int WriteTimeout { get; set; }

        /// <summary>
        /// Currently set Handshake.
        /// </summary>
        Handshake Handshake { get; set; }

        /// <summary>
        /// Opens the connection to remote device
        /// </summary>
        /// <returns></returns>
        Task<bool> Open();

        /// <summary>
        /// Synchromous opens the connection to remote device
        /// </summary>
        /// <returns></returns>
        bool SynchOpen();

        /// <summary>
        /// Discats in buffer
        /// </summary>
        void DiscardInBuffer();

        /// <summary>
        /// Discards out buffer
        /// </summary>
        void DiscardOutBuffer();

        /// <summary>
        /// Closes the connection to remote device
        /// </summary>
        void Close();

        /// <summary>
        /// Reads data from remote device
        /// </summary>
        /// <param name="noOfBytesToRead"></param>
        /// <returns></returns>
        Task<byte[]> Read(uint noOfBytesToRead);


        /// <summary>
        /// Reads data from remote device synchronously
        /// </summary>
        /// <param name="noOfBytesToRead"></param>
        /// <returns></returns>
        byte[] SynchRead(uint noOfBytesToRead);

        /// <summary>
        /// Reads data from remote device synchronously
        /// </summary>
        /// <param name="noOfBytesToRead"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        byte[] SynchRead(uint noOfBytesToRead, System.Threading.CancellationToken ct);

        /// <summary>
        /// Send data to remote device synchronously
        /// </summary>
        /// <param name="sendBuffer"></param>
        /// <param name="startIndex"></param>
        /// <param name="i"></param>
        void SynchWrite(byte[] sendBuffer, int startIndex, int i);

        /// <summary>
        /// Sends data to remote device
        /// </summary>
        /// <param name="sendBuffer"></param>
        /// <param name="startIndex"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        Task Write(byte[] sendBuffer, int startIndex, int i);

        /// <summary>
        /// Reads data from remote device
        /// </summary>
        /// <param name="noOfBytesToRead"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<byte[]> Read(uint noOfBytesToRead, System.Threading.CancellationToken ct);

        /// <summary>
        /// Sends data to remote device
        /// </summary>
        /// <param name="sendBuffer"></param>
        /// <param name="startIndex"></param>
        /// <param name="i"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task Write(byte[] sendBuffer, int startIndex, int i, System.Threading.CancellationToken ct);

        /// <summary>
        /// Gets port names
        /// </summary>
        Task<string[]> GetPortNames();
        /// <summary>
        /// Cancellable form of GetPortNames. An empty array means that no port was found.
        /// </summary>
        Task<string[]> GetPortNames(System.Threading.CancellationToken ct);
    }
}
