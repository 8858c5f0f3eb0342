using System.Threading;
using System.Threading.Tasks;

namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Manages remote device
    /// </summary>
    public interface ITelegramManager
    {
        /// <summary>
        /// Executes defined commmand, sends data paramter and listen on answer
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<byte[]> ExecuteCommand(byte command, byte[] data);

        /// <summary>
        /// Executes defined commmand, sends data paramter and listen on answer
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<byte[]> ExecuteCommand(byte command, byte[] data, CancellationToken ct);


        /// <summary>
        /// sync Executes defined commmand, sends data paramter and listen on answer
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        byte[] SynchExecuteCommand(byte command, byte[] data, CancellationToken ct);

        /// <summary>
        /// sync Executes defined commmand, sends data paramter
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        void SynchExecuteCommandSendOnly(byte command, byte[] data);

        /// <summary>
        /// sync Executes defined commmand, sends data paramter
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        void SynchExecuteCommandSendOnly(byte command, byte[] data, CancellationToken ct);
    }
}
