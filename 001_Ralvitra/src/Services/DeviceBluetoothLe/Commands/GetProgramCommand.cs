/*
 * Reads one program property from the device with a fixed GET PROGRAM <property> request, matched
 * and acknowledged against this instance's tokens. CommandValue extracts the text after the
 * three-word acknowledgement header. It substitutes "Not Set" for an empty answer or one
 * containing a question mark.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class GetProgramCommand : BaseCommand
    {
        public const string UpdateDate = "UpdateDate";
        public const string Version = "Version";
        public const string DropCount = "DropCount";
        public const string BatteryVoltageLevel = "BvoltageLevel";
        public const string TemperatureLevel = "TemperatureLevel";

        public GetProgramCommand(string systemProperty)
        {
            ReturnsValue = true;
            Tokens = new List<IToken>
            {
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "GET",
                    Position = 0
                },
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "PROGRAM",
                    Position = 1
                },
                new BaseToken
                {
                    Type = TokenType.Identifier,
                    Value = systemProperty,
                    Position = 2
                }
            };
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // Only the exact three-token form is recognised, and a property name that differs in
            // case does not match.
            if (tokens.Count == 3)
                if (tokens[0].Value == Tokens[0].Value && tokens[1].Value == Tokens[1].Value &&
                    tokens[2].Value == Tokens[2].Value)
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK PROGRAM " + Tokens[2].Value))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            // The last byte of the reply is dropped before decoding. A one-byte or empty reply
            // therefore decodes to an empty string and ends as Not Set.
            var responseString =
                System.Text.Encoding.ASCII.GetString(response.Take(response.Length - 1).ToArray());

            // Spaces are not collapsed here, so a doubled space creates an empty entry. When the
            // extra space follows the property name, Skip(3), the join and Trim still recover the
            // value: ACK PROGRAM Version  1.2 gives 1.2.
            var split = responseString.Split(' ');
            var dataSplit = string.Join(" ", split.Skip(3));

            if (dataSplit.Contains("?"))
                dataSplit = "Not Set";

            dataSplit = dataSplit.Trim();
            if (dataSplit.Length < 1)
                dataSplit = "Not Set";

            return dataSplit;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }
    }
}
