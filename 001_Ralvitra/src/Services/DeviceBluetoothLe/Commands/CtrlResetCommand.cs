/*
 * Represents the two-token CTRL RESET request, which carries no arguments and reads no value from
 * the reply. The constructor's tokens feed BaseCommand.CraftCommandPayload, and Validate passes
 * once the acknowledgement text is found.
 */
using System.Collections.Generic;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class CtrlResetCommand : BaseCommand
    {
        public CtrlResetCommand()
        {
            Tokens = new List<IToken>
            {
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "CTRL",
                    Position = 0
                },
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "RESET",
                    Position = 1
                }
            };
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // Uses exact string equality on both tokens, so a difference in case or extra
            // whitespace in a parsed token makes it invalid.
            if (tokens.Count == 2)
                if (tokens[0].Value == "CTRL" && tokens[1].Value == "RESET")
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK CTRL RESET"))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            // Nothing is parsed from the acknowledgement, so null is returned even when Validate
            // succeeded.
            return null;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }
    }
}
