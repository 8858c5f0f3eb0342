using System.Threading;
using System.Threading.Tasks;

namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Telegram transmitter
    /// </summary>
    public interface ITelegramTransmiter
    {
        /// <summary>
        /// Synchronously sends data
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sendBuffer"></param>
        /// <param name="sizeOfCommand"></param>
        void SynchSendData(byte command, byte[] sendBuffer, int sizeOfCommand);

        /// <summary>
        /// Sends data
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sendBuffer"></param>
        /// <param name="sizeOfCommand"></param>
        /// <returns></returns>
        Task SendData(byte command, byte[] sendBuffer, int sizeOfCommand);

        /// <summary>
        /// Sends data
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sendBuffer"></param>
        /// <param name="sizeOfCommand"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task SendData(byte command, byte[] sendBuffer, int sizeOfCommand, CancellationToken ct);

        /// <summary>
        /// Receives data from rmeote deviddce
        /// </summary>
        /// <returns></returns>
        Task<byte[]> ReceiveData();

        /// <summary>
        /// Receives data from rmeote deviddce
        /// </summary>
        /// <returns></returns>
        byte[] SynchReceiveData();

        /// <summary>
        /// Receives data from rmeote deviddce
        /// </summary>
        /// <returns></returns>
        byte[] SynchReceiveData(CancellationToken ct);

        /// <summary>
        /// Receives data from rmeote deviddce
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<byte[]> ReceiveData(CancellationToken ct);
    }
}
