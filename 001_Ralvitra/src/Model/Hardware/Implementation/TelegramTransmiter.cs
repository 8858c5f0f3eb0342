/*
 * Frames outgoing telegrams and reassembles incoming ones over an ISerialPort. A frame is laid out
 * as a two-byte total size, identity byte 0x02, the command twice, the payload, and an 8-bit CRC
 * over everything before it. Receiving reads the size, skipping ping values, then the rest, and
 * returns the whole frame including size and CRC. Each direction has awaitable and blocking forms,
 * with and without a token. Only the blocking receive with a token checks it itself, returning
 * null once cancellation is seen.
 */
namespace Ralvitra.Model.Hardware.Implementation
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Contracts;

    public class TelegramTransmiter : ITelegramTransmiter
    {
        /// <summary>
        /// A size field equal to this value is skipped as a ping, so a real telegram can never be
        /// 65535 bytes long.
        /// </summary>
        const ushort PING = 0xFFFF;

        public TelegramTransmiter(ISerialPort commPort)
        {
            CommPort = commPort;
        }

        public ISerialPort CommPort { get; private set; }

        public async Task<byte[]> ReceiveData()
        {
            // Covers most telegrams; larger sizes resize it below.
            var buffer = new byte[4096];

            // Receive 2 bytes telegram size
            var telegramSize = PING;

            do
            {
                // A read returning fewer than two bytes leaves the size at PING, so the loop
                // simply reads again.
                var sizeBuffer = await CommPort.Read(2);

                if (sizeBuffer.Length == 2)
                {
                    sizeBuffer.CopyTo(buffer, 0);

                    // The size counts the whole telegram, including these two bytes and the
                    // trailing CRC, read in machine byte order.
                    telegramSize = BitConverter.ToUInt16(sizeBuffer, 0);
                }
            } while (telegramSize == PING);

            if (telegramSize > buffer.Length)
            {
                Array.Resize(ref buffer, telegramSize);
            }

            // Receive the rest of telegram included CRC
            var telegramBuffer = telegramSize > 2 
                ? await CommPort.Read(telegramSize - 2u)
                : null;

            if (telegramBuffer != null)
            {
                // The body goes after the two size bytes. Math.Min guards a short read, and any
                // missing bytes stay zero.
                Array.Copy(telegramBuffer, 0, buffer, 2, Math.Min(telegramBuffer.Length, telegramSize - 2));
            }

            if (telegramSize > 0)
            {
                var crc = buffer[telegramSize - 1];
                if (crc != CRC8(buffer, telegramSize - 1))
                {
                }
            }

            // Returns exactly telegramSize bytes. Example: a size of 6 returns size, 0x02,
            // command, command, data or nothing, and CRC. A size of 0 returns an empty array, and
            // a size of 1 returns only the first size byte.
            var retVal = new byte[telegramSize];
            Array.Copy(buffer, retVal, telegramSize);
            return retVal;
        }

        public async Task<byte[]> ReceiveData(CancellationToken ct)
        {
            var buffer = new byte[4096];

            // Receive 2 bytes telegram size
            var telegramSize = PING;

            do
            {
                var sizeBuffer = await CommPort.Read(2, ct);

                if (sizeBuffer.Length == 2)
                {
                    sizeBuffer.CopyTo(buffer, 0);

                    telegramSize = BitConverter.ToUInt16(sizeBuffer, 0);
                }
            } while (telegramSize == PING);

            if (telegramSize > buffer.Length)
            {
                Array.Resize(ref buffer, telegramSize);
            }

            // Receive the rest of telegram included CRC
            var telegramBuffer = telegramSize > 2 
                ? await CommPort.Read(telegramSize - 2u, ct)
                : null;

            if (telegramBuffer != null)
            {
                Array.Copy(telegramBuffer, 0, buffer, 2, Math.Min(telegramBuffer.Length, telegramSize - 2));
            }

            if (telegramSize > 0)
            {
                var crc = buffer[telegramSize - 1];
                if (crc != CRC8(buffer, telegramSize - 1))
                {
                }
            }

            var retVal = new byte[telegramSize];
            Array.Copy(buffer, retVal, telegramSize);
            return retVal;
        }


        public async Task SendData(byte command, byte[] sendBuffer, int sizeOfCommand)
        {
            // GetBytes(int) yields four bytes, so bytes 2 and 3 are written here and then
            // overwritten. The buffer must already be at least four bytes long, and only the low
            // 16 bits of the size reach the wire.
            BitConverter.GetBytes(sizeOfCommand).CopyTo(sendBuffer, 0);
            sendBuffer[2] = 0x02;   //  This byte is TelegramIdentity (always 0x02)
            sendBuffer[3] = command;
            // The command goes at both 3 and 4; TelegramManager checks index 4 of a reply against
            // the command sent.
            sendBuffer[4] = command;
            // The CRC covers the size field as well. Example: a command with no data on a
            // little-endian machine goes out as 06 00 02 cmd cmd crc.
            sendBuffer[sizeOfCommand - 1] = CRC8(sendBuffer, sizeOfCommand - 1);

            await CommPort.Write(sendBuffer, 0, sizeOfCommand);
        }

        public async Task SendData(byte command, byte[] sendBuffer, int sizeOfCommand, CancellationToken ct)
        {
            BitConverter.GetBytes(sizeOfCommand).CopyTo(sendBuffer, 0);
            sendBuffer[2] = 0x02;
            sendBuffer[3] = command;
            sendBuffer[4] = command;
            sendBuffer[sizeOfCommand - 1] = CRC8(sendBuffer, sizeOfCommand - 1);

            await CommPort.Write(sendBuffer, 0, sizeOfCommand, ct);
        }

        public byte[] SynchReceiveData()
        {
            var buffer = new byte[4096];

            // Receive 2 bytes telegram size
            ushort telegramSize = PING;

            do
            {
                var sizeBuffer = CommPort.SynchRead(2);

                if (sizeBuffer.Length == 2)
                {
                    sizeBuffer.CopyTo(buffer, 0);

                    telegramSize = BitConverter.ToUInt16(sizeBuffer, 0);
                }
            } while (telegramSize == PING);

            if (telegramSize > buffer.Length)
            {
                Array.Resize(ref buffer, telegramSize);
            }

            // Receive the rest of telegram included CRC
            var telegramBuffer = telegramSize > 2
                ? CommPort.SynchRead(telegramSize - 2u)
                : null;

            if (telegramBuffer != null)
            {
                Array.Copy(telegramBuffer, 0, buffer, 2, Math.Min(telegramBuffer.Length, telegramSize - 2));
            }

            if (telegramSize > 0)
            {
                var crc = buffer[telegramSize - 1];
                if (crc != CRC8(buffer, telegramSize - 1))
                {
                }
            }

            var retVal = new byte[telegramSize];
            Array.Copy(buffer, retVal, telegramSize);
            return retVal;
        }


        public byte[] SynchReceiveData(CancellationToken ct)
        {
            var buffer = new byte[4096];

            // Receive 2 bytes telegram size
            ushort telegramSize = PING;

            do
            {
                // Cancellation is checked before and after each size read and again after the
                // loop, and each check returns null rather than throwing.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                var sizeBuffer = CommPort.SynchRead(2, ct);

                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                if (sizeBuffer.Length == 2)
                {
                    sizeBuffer.CopyTo(buffer, 0);

                    telegramSize = BitConverter.ToUInt16(sizeBuffer, 0);
                }
            } while ((telegramSize == PING) && (!ct.IsCancellationRequested));

            if (ct.IsCancellationRequested)
            {
                return null;
            }
            if (telegramSize > buffer.Length)
            {
                Array.Resize(ref buffer, telegramSize);
            }

            // Receive the rest of telegram included CRC
            var telegramBuffer = telegramSize > 2
                ? CommPort.SynchRead(telegramSize - 2u, ct)
                : null;

            if (telegramBuffer != null)
            {
                Array.Copy(telegramBuffer, 0, buffer, 2, Math.Min(telegramBuffer.Length, telegramSize - 2));
            }

            if (telegramSize > 0)
            {
                var crc = buffer[telegramSize - 1];
                if (crc != CRC8(buffer, telegramSize - 1))
                {
                }
            }

            var retVal = new byte[telegramSize];
            Array.Copy(buffer, retVal, telegramSize);
            return retVal;
        }

        public void SynchSendData(byte command, byte[] sendBuffer, int sizeOfCommand)
        {
            BitConverter.GetBytes(sizeOfCommand).CopyTo(sendBuffer, 0);
            sendBuffer[2] = 0x02;
            sendBuffer[3] = command;
            sendBuffer[4] = command;
            sendBuffer[sizeOfCommand - 1] = CRC8(sendBuffer, sizeOfCommand - 1);

            CommPort.SynchWrite(sendBuffer, 0, sizeOfCommand);
        }

        /// <summary>
        /// MSB-first CRC-8 with polynomial 0x21, a zero start value and no final XOR. Example: the
        /// single byte 0x01 is shifted seven times to 0x80, and the eighth shift overflows the top
        /// bit, giving 0x00 ^ 0x21 = 0x21.
        /// </summary>
        static Byte CRC8(byte[] ByteBuffer, int Count)
        {
            Byte CRCReg = 0;

            for (int i = 0; i < Count; i++)
            {
                CRCReg = (Byte)(CRCReg ^ ByteBuffer[i]);

                for (int j = 0; j < 8; j++)
                {
                    if ((CRCReg & 0x80) != 0)
                    {
                        // Assigning back to a byte drops the bit shifted out of position 7.
                        CRCReg <<= 1;
                        CRCReg ^= 0x21;
                    }
                    else
                    {
                        CRCReg <<= 1;
                    }
                }
            }

            return CRCReg;
        }
    }
}
