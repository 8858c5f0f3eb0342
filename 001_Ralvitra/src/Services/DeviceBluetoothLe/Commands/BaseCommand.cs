using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <summary>
    /// Base command.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseCommand"/> class.
        /// </summary>
        protected BaseCommand()
        {
            Guid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the Interop command unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        public string Guid { get; set; }

        /// <summary>
        ///     Gets or sets the tokens.
        /// </summary>
        /// <value>The tokens.</value>
        public List<IToken> Tokens { get; set; }

        /// <summary>
        /// Joins the crafted bytes of every token with single spaces and adds no trailing space or
        /// terminator. For example, tokens "CTRL" (4 bytes) and "ABORT" (5 bytes) give a 4 + 5 + 2
        /// - 1 = 10 byte buffer.
        /// </summary>
        public byte[] CraftCommandPayload()
        {
            // One separator per gap, so Tokens.Count - 1 spaces. An empty token list gives a size
            // of -1 and throws here. CraftToken is called twice per token, so it must return the
            // same length each time.
            var buffer = new byte[Tokens.Sum(t => t.CraftToken().Length) + Tokens.Count - 1];
            var bufferCnt = 0;
            foreach (var token in Tokens)
            {
                var b = token.CraftToken();
                Buffer.BlockCopy(b, 0, buffer, bufferCnt, b.Length);
                bufferCnt += b.Length;
                // Stops the space from being written after the last token. Without this check, the
                // write would land one byte past the end of the buffer.
                if (bufferCnt >= buffer.Length - 1) continue;
                buffer[bufferCnt] = Convert.ToByte(' ');
                bufferCnt++;
            }

            return buffer;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance returns a value.
        /// </summary>
        /// <value><c>true</c> if this instance returns a value; otherwise, <c>false</c>.</value>
        public bool ReturnsValue { get; set; }

        /// <inheritdoc />
        public abstract bool IsValidCommand(List<IToken> tokens);

        /// <inheritdoc />
        public abstract bool Validate(byte[] response);

        /// <inheritdoc />
        public abstract object CommandValue(byte[] response);
    }

    /// <summary>
    /// Command response.
    /// </summary>
    public class CommandResponse
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public CommandResponseState State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has response.
        /// </summary>
        /// <value><c>true</c> if this instance has response; otherwise, <c>false</c>.</value>
        public bool HasResponse { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public CommandResponseType Type { get; set; }

        /// <summary>
        ///     Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public byte[] Response { get; set; }

        /// <summary>
        ///     Gets or sets the simple data.
        /// </summary>
        /// <value>The simple data.</value>
        public string SimpleData { get; set; }

        /// <summary>
        ///     Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public Calibration.RawMeasurment PayloadData { get; set; }
    }
}
