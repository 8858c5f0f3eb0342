/*
 * Reads one system property, named by one of the identifiers in the constants, with a GET SYSTEM
 * <property> request. Validate looks for ACK SYSTEM followed by that property. CommandValue
 * returns the words after the three-word header, or "Not Set" when none remain or the text holds a
 * question mark.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class GetSystemCommand : BaseCommand
    {
        public const string SystemSerialNumber = "SerialNumber";
        public const string LoadCellSerialNumber = "LcellSn";
        public const string GeophoneOneSerialNumber = "Geo1Sn";
        public const string GeophoneTwoSerialNumber = "Geo2Sn";
        public const string GeophoneThreeSerialNumber = "Geo3Sn";

        public GetSystemCommand(string systemProperty)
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
                    Value = "SYSTEM",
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
            // Compares against this instance's own tokens, so it recognises only the request for
            // the same property name, case-sensitively.
            if (tokens.Count == 3)
                if (tokens[0].Value == Tokens[0].Value && tokens[1].Value == Tokens[1].Value &&
                    tokens[2].Value == Tokens[2].Value)
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK SYSTEM " + Tokens[2].Value))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            // The final byte is removed before ASCII decoding, and the remaining text is split on
            // single spaces.
            var responseString =
                System.Text.Encoding.ASCII.GetString(response.Take(response.Length - 1).ToArray());

            var split = responseString.Split(' ');
            // For ACK SYSTEM SerialNumber 12345, the first three words are skipped and 12345 is
            // returned.
            var dataSplit = string.Join(" ", split.Skip(3));

            // Trimming before the checks means a reply that has only spaces after the header also
            // ends as Not Set.
            dataSplit = dataSplit.Trim();
            if (dataSplit.Contains("?"))
                dataSplit = "Not Set";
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
