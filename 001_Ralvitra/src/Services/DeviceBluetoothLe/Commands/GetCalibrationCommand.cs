/*
 * Reads one calibration property from the device. The constants name the identifiers the
 * constructor accepts, and an optional position adds a fourth token. IsValidCommand and Validate
 * compare against this instance's own tokens. CommandValue turns the text reply into the property
 * value, falling back to "Not Set" when the device reports none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class GetCalibrationCommand : BaseCommand
    {
        public const string CalibrationDate = "CalibrationDate";
        public const string Initials = "Initials";
        public const string ForceOffset = "ForceOffset";
        public const string ForceSlope = "ForceSlope";
        public const string Grc = "GRC";
        public const string Gfc = "GFC";
        public const string GeoOffset = "GeoOffset";
        public const string GeoSlope = "GeoSlope";
        public const string GeoDamping = "GeoDamping";
        public const string GeoResonanceFrequency = "GeoResonanceFrequency";
        public const string TempOffset = "TempOffset";
        public const string TempSlope = "TempSlope";

        /// <summary>
        /// Without a position the request is GET CALIBRATION &lt;property&gt;. With position 2 it
        /// gains a fourth token "2" of type Position.
        /// </summary>
        public GetCalibrationCommand(string systemProperty, int? position = null)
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
                    Value = "CALIBRATION",
                    Position = 1
                },
                new BaseToken
                {
                    Type = TokenType.Identifier,
                    Value = systemProperty,
                    Position = 2
                }
            };
            if (position != null) Tokens.Add(new BaseToken {Position = 3, Value = position.ToString(), Type = TokenType.Position});
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // A three-token list is compared with this instance's first three tokens only, so it
            // also matches an instance that was built with a position.
            if (tokens.Count == 3)
                if (tokens[0].Value == Tokens[0].Value && tokens[1].Value == Tokens[1].Value &&
                    tokens[2].Value == Tokens[2].Value)
                    return true;

            // Tokens[3] exists only when a position was given. If this instance has three tokens,
            // a four-token request does not match.
            if (tokens.Count == 4 && Tokens.Count == 4)
                if (tokens[0].Value == Tokens[0].Value && tokens[1].Value == Tokens[1].Value &&
                    tokens[2].Value == Tokens[2].Value && tokens[3].Value == Tokens[3].Value)
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            // The expected acknowledgement omits GET and includes the property name, so the check
            // is tied to the requested identifier.
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK CALIBRATION " + Tokens[2].Value))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            var responseString = System.Text.Encoding.ASCII.GetString(response);

            var options = RegexOptions.None;
            // Runs of two or more spaces are collapsed first, so the word split below does not
            // yield empty entries that would shift what Skip(3) removes.
            var regex = new Regex("[ ]{2,}", options);
            responseString = regex.Replace(responseString, " ");

            var split = responseString.Split(' ');
            // Drops the first three words and rejoins the rest: ACK CALIBRATION ForceSlope 1.25
            // yields 1.25, and a value containing spaces keeps them as single spaces.
            var dataSplit = string.Join(" ", split.Skip(3));

            // Any question mark in the remaining text replaces the whole value with Not Set.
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
