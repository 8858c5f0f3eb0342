namespace Ralvitra.Model.Hardware.Implementation
{
    using System;
    using System.Threading.Tasks;
    using System.Threading;
    using Contracts;

    public class TelegramManager : ITelegramManager
    {
        private const ushort BASESIZE = 6; // SIZE LENGTH = 2 + CommandCode = 1 + COMMAND + CRC8 = 1
        private const int CommandIndex = 4;
        private readonly ITelegramTransmiter telegramTransmiter;

        public TelegramManager(ITelegramTransmiter telegramTransmiter)
        {
            this.telegramTransmiter = telegramTransmiter;
        }

        public async Task<byte[]> ExecuteCommand(byte command, byte[] data)
        {
            var length = data.Length + BASESIZE;
            var toBeSentBuffer = new byte[length];
            data.CopyTo(toBeSentBuffer, CommandIndex + 1);
            await telegramTransmiter.SendData(command, toBeSentBuffer, length);

            var receivedBuffer = await telegramTransmiter.ReceiveData();

            //varning CommandEcho (command = [3] samt excuteCommand (command = [4] )) 
            //Kolla om meddelande är retur av kommandot ska rensa bort kommando och CRC8 från buffer och returnera enbart data
            if ( receivedBuffer.Length >= BASESIZE && receivedBuffer[CommandIndex] == command)
            {
                var returnBuffer = new byte[receivedBuffer.Length - BASESIZE];
                Array.Copy(receivedBuffer, CommandIndex + 1, returnBuffer, 0, receivedBuffer.Length - BASESIZE);
                return returnBuffer;
            } 
            else
            {
                return receivedBuffer;
            }
        }

        public async Task<byte[]> ExecuteCommand(byte command, byte[] data, CancellationToken ct)
        {
            var length = data.Length + BASESIZE;
            var toBeSentBuffer = new byte[length];
            data.CopyTo(toBeSentBuffer, CommandIndex + 1);
            await telegramTransmiter.SendData(command, toBeSentBuffer, length, ct);

            var receivedBuffer = await telegramTransmiter.ReceiveData(ct);

            //Kolla om meddelande är retur av kommandot ska rensa bort kommando och CRC8 från buffer och returnera enbart data
            if (receivedBuffer.Length >= BASESIZE && receivedBuffer[CommandIndex] == command)
            {
                var returnBuffer = new byte[receivedBuffer.Length - BASESIZE];
                Array.Copy(receivedBuffer, CommandIndex + 1, returnBuffer, 0, receivedBuffer.Length - BASESIZE);
                return returnBuffer;
            }
            else
            {
                return receivedBuffer;
            }
        }

        public byte[] SynchExecuteCommand(byte command, byte[] data, CancellationToken ct)
        {
            var length = data.Length + BASESIZE;
            var toBeSentBuffer = new byte[length];
            data.CopyTo(toBeSentBuffer, CommandIndex + 1);
            telegramTransmiter.SynchSendData(command, toBeSentBuffer, length);

            // A cancelled receive gives null, which is handed back as it is.
            var receivedBuffer = telegramTransmiter.SynchReceiveData(ct);

            //Kolla om meddelande är retur av kommandot ska rensa bort kommando och CRC8 från buffer och returnera enbart data
            if (receivedBuffer?.Length >= BASESIZE && receivedBuffer[CommandIndex] == command)
            {
                var returnBuffer = new byte[receivedBuffer.Length - BASESIZE];
                Array.Copy(receivedBuffer, CommandIndex + 1, returnBuffer, 0, receivedBuffer.Length - BASESIZE);
                return returnBuffer;
            }
            else
            {
                return receivedBuffer;
            }
        }

        public void SynchExecuteCommandSendOnly(byte command, byte[] data)
        {
            var length = data.Length + BASESIZE;
            var toBeSentBuffer = new byte[length];
            data.CopyTo(toBeSentBuffer, CommandIndex + 1);
            telegramTransmiter.SynchSendData(command, toBeSentBuffer, length);
        }

        public void SynchExecuteCommandSendOnly(byte command, byte[] data, CancellationToken ct)
        {
            var length = data.Length + BASESIZE;
            var toBeSentBuffer = new byte[length];
            data.CopyTo(toBeSentBuffer, CommandIndex + 1);
            telegramTransmiter.SynchSendData(command, toBeSentBuffer, length);
        }
    }
}
