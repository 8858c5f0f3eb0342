/*
 * Writes one calibration property to the device. One constructor addresses a position and sends
 * SET CALIBRATION <property> <position> <value>. The other sends SET CALIBRATION <property>
 * <value>, and the constants list the property identifiers. Validate looks for the
 * property-specific acknowledgement; no value is read back, so ReturnsValue is false and
 * CommandValue returns null.
 */
using System.Collections.Generic;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class SetCalibrationCommand : BaseCommand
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
        /// The position becomes a Position-type token between the identifier and the value, giving
        /// five tokens. SetCalibrationCommand("GeoSlope", 1, "0.5") yields SET CALIBRATION GeoSlope
        /// 1 0.5 as token values.
        /// </summary>
        public SetCalibrationCommand(string systemProperty, int poosition, string value)
        {
            ReturnsValue = false;
            Tokens = new List<IToken>
            {
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "SET",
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
                },
                new BaseToken
                {
                    Type = TokenType.Position,
                    Value = poosition.ToString(),
                    Position = 3
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = value,
                    Position = 4
                }
            };
        }

        /// <summary>
        /// Without a position the value token sits at index 3, giving four tokens, for example SET
        /// CALIBRATION ForceOffset 12.
        /// </summary>
        public SetCalibrationCommand(string systemProperty, string value)
        {
            ReturnsValue = false;
            Tokens = new List<IToken>
            {
                new BaseToken
                {
                    Type = TokenType.Keyword,
                    Value = "SET",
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
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = value,
                    Position = 3
                }
            };
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // Only a three-token list, compared with this instance's first three tokens, is
            // accepted. So the four- and five-token forms this class builds are not recognised as
            // valid by this check.
            if (tokens.Count == 3)
                if (tokens[0].Value == Tokens[0].Value && tokens[1].Value == Tokens[1].Value &&
                    tokens[2].Value == Tokens[2].Value)
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            // Unlike GetCalibrationCommand, the expected acknowledgement includes SET, so ACK
            // CALIBRATION ForceSlope alone does not pass. The written value is not compared.
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK SET CALIBRATION " + Tokens[2].Value))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            // A write reads nothing back, so null is returned regardless of the reply.
            return null;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }
    }
}
