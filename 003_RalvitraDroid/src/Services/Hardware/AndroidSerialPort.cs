/*
 * Presents a Bluetooth RFCOMM connection to a bonded device as a serial port. The device is picked
 * by PortName from the adapter's bonded list, and its first service UUID is used to create the
 * socket held in comport. Each read and write first reconnects if that socket is no longer
 * connected. Reads loop until the requested byte count has arrived, and they raise ConnectionLost
 * and throw once a read returns zero bytes. IsOpen is a bindable property refreshed from the
 * socket after connecting or closing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Ralvitra.Model.Hardware.Contracts;
using Prism.Mvvm;

namespace Ralvitra.Droid.Services.Hardware
{
    public class AndroidSerialPort : BindableBase, ISerialPort
    {
        public string PortName { get; set; } = "RALVITRA";

        /// <summary>
        /// Replaced by Open, SynchOpen and Reconnect whenever they find a device; null until one of
        /// them does.
        /// </summary>
        private BluetoothSocket comport;

        private bool isOpen;
        public bool IsOpen
        {
            get => isOpen;
            // SetProperty raises PropertyChanged only when the value actually changes.
            private set => SetProperty(ref isOpen, value);
        }

        public int BaudRate { get; set; }

        public int ReadTimeout { get; set; }

        public int WriteTimeout { get; set; }

        public Handshake Handshake { get; set; }

        public event EventHandler ConnectionLost;

        public void Close()
        {
            // Does nothing when no socket exists or it is already disconnected.
            if (comport != null && comport.IsConnected)
            {
                comport.Close();
                IsOpen = comport.IsConnected;
            }
        }

        public void DiscardInBuffer()
        {
        }

        public void DiscardOutBuffer()
        {
        }

        public async Task<string[]> GetPortNames()
        {
            // Lists the names of all bonded devices; the result is null when the device has no
            // Bluetooth adapter.
            return await Task.FromResult(BluetoothAdapter.DefaultAdapter?.BondedDevices.Select(ss => ss.Name).ToArray());
        }

        public async Task<string[]> GetPortNames(CancellationToken ct)
        {
            return await Task.FromResult(BluetoothAdapter.DefaultAdapter?.BondedDevices.Select(ss => ss.Name).ToArray());
        }

        public async Task<bool> Open()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                return false;
            }

            // Matching is by substring, so with the default "RALVITRA" any bonded device whose name
            // contains it qualifies and the first one wins.
            BluetoothDevice device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(ss => ss.Name.Contains(PortName));
            if (device != null)
            {
                // Only the first UUID is used; unlike SynchOpen and Reconnect, this path does not
                // call FetchUuidsWithSdp first, so it relies on whatever GetUuids already returns.
                var uuids = device.GetUuids();
                this.comport = device.CreateRfcommSocketToServiceRecord(uuids[0].Uuid);
                await comport.ConnectAsync();
                IsOpen = comport.IsConnected;
                return IsOpen;
            }

            return false;
        }

        public async Task<byte[]> Read(uint noOfBytesToRead)
        {
            byte[] buffer = new byte[noOfBytesToRead];

            if (!this.comport.IsConnected)
            {
                // Reconnect blocks on a synchronous Connect even inside this async method.
                Reconnect();
            }

            int read = await this.comport.InputStream.ReadAsync(buffer, 0, (int)noOfBytesToRead);
            // A socket read can return fewer bytes than asked, so reading continues at offset read
            // until the buffer is full; a 10-byte request that gets 4 and then 6 bytes takes two
            // calls.
            while (read < noOfBytesToRead)
            {
                read += BytesOrConnectionLost(await this.comport.InputStream.ReadAsync(buffer, read, (int)(noOfBytesToRead - read)));
            }

            return buffer;
        }

        public async Task<byte[]> Read(uint noOfBytesToRead, CancellationToken ct)
        {
            if (!comport.IsConnected)
            {
                Reconnect();
            }

            byte[] buffer = new byte[noOfBytesToRead];

            int read = await comport.InputStream.ReadAsync(buffer, 0, (int)noOfBytesToRead, ct);
            while (read < noOfBytesToRead)
            {
                read += BytesOrConnectionLost(await comport.InputStream.ReadAsync(buffer, read, (int)(noOfBytesToRead - read), ct));
            }

            return buffer;
        }

        public bool SynchOpen()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                return false;
            }

            BluetoothDevice device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(ss => ss.Name.Contains(PortName));
            if (device != null)
            {
                // FetchUuidsWithSdp only starts an asynchronous query, so GetUuids on the next
                // line still returns the UUIDs already known.
                device.FetchUuidsWithSdp();
                var uuids = device.GetUuids();
                this.comport = device.CreateRfcommSocketToServiceRecord(uuids[0].Uuid);
                comport.Connect();
                IsOpen = comport.IsConnected;
                return IsOpen;
            }

            return false;
        }

        /// <summary>
        /// Separate locks let one synchronous read and one synchronous write run at the same time,
        /// while two reads or two writes cannot interleave on the stream.
        /// </summary>
        private object readlock = new object();
        private object writelock = new object();

        public byte[] SynchRead(uint noOfBytesToRead)
        {
            lock (readlock)
            {
                if (!comport.IsConnected)
                {
                    Reconnect();
                }

                byte[] buffer = new byte[noOfBytesToRead];

                int read = comport.InputStream.Read(buffer, 0, (int)noOfBytesToRead);
                while (read < noOfBytesToRead)
                {
                    read += BytesOrConnectionLost(comport.InputStream.Read(buffer, read, (int)(noOfBytesToRead - read)));
                }

                return buffer;
            }
        }

        public byte[] SynchRead(uint noOfBytesToRead, CancellationToken ct)
        {
            lock (readlock)
            {
                if (!comport.IsConnected)
                {
                    Reconnect();
                }

                // The read runs on its own task and is raced against a 60-second timer and the
                // token, since a blocking stream Read takes no token.
                var timeout = Task.Delay(60 * 1000);
                // The reader task and the close below both use this captured socket, so they act
                // on the same connection even if comport is replaced meanwhile.
                var socket = comport;
                var readAll = new Task<byte[]>(
                    () =>
                    {
                        byte[] buffer = new byte[noOfBytesToRead];

                        int read = socket.InputStream.Read(buffer, 0, (int)noOfBytesToRead);
                        // Checking the token here lets a cancelled read stop between chunks.
                        while ((read < noOfBytesToRead) && (!ct.IsCancellationRequested))
                        {
                            read += BytesOrConnectionLost(socket.InputStream.Read(buffer, read, (int)(noOfBytesToRead - read)));
                        }

                        return buffer;
                    });
                readAll.Start();

                try
                {
                    // Cancellation makes WaitAny throw OperationCanceledException, which the empty
                    // catch absorbs, while a timeout just returns; in either case a read that
                    // already ran to completion returns its buffer.
                    Task.WaitAny(new Task[] { readAll, timeout }, ct);
                    if (readAll.IsCompleted && readAll.Status == TaskStatus.RanToCompletion)
                    {
                        return readAll.Result;
                    }
                }
                catch
                {
                }

                // A read still blocked after the timeout or cancellation is ended by closing the
                // socket, and null is returned. A faulted read, such as a lost connection, is
                // already complete, so null is returned without closing.
                if (!readAll.IsCompleted)
                {
                    socket.Close();
                    IsOpen = comport.IsConnected;
                }

                return null;
            }
        }

        public void SynchWrite(byte[] sendBuffer, int startIndex, int i)
        {
            lock (writelock)
            {
                if (!comport.IsConnected)
                {
                    Reconnect();
                }

                // Writes i bytes of sendBuffer starting at startIndex.
                comport.OutputStream.Write(sendBuffer, startIndex, i);
            }
        }

        public async Task Write(byte[] sendBuffer, int startIndex, int i)
        {
            if (!comport.IsConnected)
            {
                Reconnect();
            }

            await comport.OutputStream.WriteAsync(sendBuffer, startIndex, i);
        }

        public async Task Write(byte[] sendBuffer, int startIndex, int i, CancellationToken ct)
        {
            if (!comport.IsConnected)
            {
                Reconnect();
            }

            await comport.OutputStream.WriteAsync(sendBuffer, startIndex, i, ct);
        }

        /// <summary>
        /// Repeats the synchronous opening steps; with no adapter or no matching bonded device it
        /// returns false and leaves comport unchanged, and the callers here ignore the result.
        /// </summary>
        private bool Reconnect()
        {
            if (BluetoothAdapter.DefaultAdapter != null)
            {
                BluetoothDevice device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(ss => ss.Name.Contains(PortName));
                if (device != null)
                {
                    device.FetchUuidsWithSdp();
                    var uuids = device.GetUuids();
                    this.comport = device.CreateRfcommSocketToServiceRecord(uuids[0].Uuid);
                    comport.Connect();
                    IsOpen = comport.IsConnected;
                    return IsOpen;
                }
            }

            return false;
        }

        /// <summary>
        /// A stream read of zero bytes means the connection has ended, so it is reported and
        /// thrown rather than read again forever.
        /// </summary>
        private int BytesOrConnectionLost(int count)
        {
            if (count == 0)
            {
                OnConnectionLost();
                throw new System.IO.EndOfStreamException();
            }

            return count;
        }

        /// <summary>
        /// Virtual so that a subclass can add handling; the event is raised on whichever thread hit
        /// the zero-byte read.
        /// </summary>
        protected virtual void OnConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
    }
}
