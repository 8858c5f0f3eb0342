/*
 * Builds the CTRL LED request with an on/off flag and two timing values, recognises matching token
 * lists and checks the device acknowledgement. No value is read from the reply.
 */
using System.Collections.Generic;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class CtrlLedCommand : BaseCommand
    {
        /// <summary>
        /// The flag is sent as "1" or "0" rather than as a boolean word, so CtrlLedCommand(true,
        /// 500, 250) yields the values CTRL, LED, 1, 500, 250.
        /// </summary>
        public CtrlLedCommand(bool onState, int onTime, int offTime)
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
                    Value = "LED",
                    Position = 1
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = onState ? "1" : "0",
                    Position = 2
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = $"{onTime}",
                    Position = 3
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = $"{offTime}",
                    Position = 4
                }
            };
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // Requires exactly five tokens whose last three parse as int. CTRL LED 1 500 250
            // passes, while CTRL LED true 500 250 or a decimal such as 2.5 fails.
            if (tokens.Count == 5)
                if (tokens[0].Value == "CTRL" && tokens[1].Value == "LED" &&
                    int.TryParse(tokens[2].Value, out _) && int.TryParse(tokens[3].Value, out _) &&
                    int.TryParse(tokens[4].Value, out _))
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            // Only the acknowledgement prefix is checked; the echoed values are not compared with
            // the ones sent.
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK CTRL LED"))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            return null;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }
    }
}
