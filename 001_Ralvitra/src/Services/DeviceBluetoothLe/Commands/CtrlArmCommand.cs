/*
 * Builds the CTRL ARM request carrying a trigger value and a pretrigger time, and turns the reply
 * into a measurement. CommandValue hands the raw bytes to
 * CalibrationCalculation.ExtractMeasurment. If that throws, the reply is Base64-encoded, cut into
 * chunks and sent with the error to App Center Crashes, and null is returned. As an
 * IContinuousCommand it also accepts every continued response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class CtrlArmCommand : BaseCommand, IContinuousCommand
    {
        /// <summary>
        /// Both integers become decimal text tokens, so CtrlArmCommand(500, 20) produces the token
        /// values CTRL, ARM, "500" and "20".
        /// </summary>
        public CtrlArmCommand(int triggerValue, int pretrigTime)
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
                    Value = "ARM",
                    Position = 1
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = $"{triggerValue}",
                    Position = 2
                },
                new BaseToken
                {
                    Type = TokenType.Value,
                    Value = $"{pretrigTime}",
                    Position = 3
                }
            };
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            // The two values only need to parse as double, so CTRL ARM 1.5 20 is accepted even
            // though the constructor itself only produces whole numbers. Parsing follows the
            // current culture.
            if (tokens.Count == 4)
                if (tokens[0].Value == "CTRL" && tokens[1].Value == "ARM" &&
                    double.TryParse(tokens[2].Value, out _) && double.TryParse(tokens[3].Value, out _))
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK CTRL ARM"))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            try
            {
                // A null response skips extraction and yields null rather than an error report.
                if (response != null) return CalibrationCalculation.ExtractMeasurment(response, 0.25);
                return null;
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    // Base64 turns the binary reply into text so it can be attached as error
                    // properties.
                    var responseBase = Convert.ToBase64String(response);
                    var split = Split(responseBase, 90).ToList();
                    var dict = new Dictionary<string, string>();
                    // Keys run Drop_0, Drop_1 and so on, one per chunk, so the payload is spread
                    // over several properties.
                    for (var i = 0; i < split.Count; i++) dict.Add($"Drop_{i}", split[i]);
                    Crashes.TrackError(e, dict);
                }
                else
                {
                    var dict = new Dictionary<string, string>
                    {
                        {"Drop", "NoData"}
                    };
                    Crashes.TrackError(e, dict);
                }
            }

            return null;
        }

        /// <summary>
        ///     We are not validating the server response
        /// </summary>
        /// <returns><c>true</c>, if continued response was validated, <c>false</c> otherwise.</returns>
        /// <param name="response">Response.</param>
        public bool ValidateContinuedResponse(string response)
        {
            return true;
        }


        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }

        private static IEnumerable<string> Split(string str, int chunkSize)
        {
            // Only whole chunks are produced. A 200-character string gives chunks at offsets 0 and
            // 90 and leaves out the final 20 characters, and a string shorter than chunkSize gives
            // none.
            return Enumerable.Range(0, str.Length / chunkSize)
                .Select(i => str.Substring(i * chunkSize, chunkSize));
        }
    }
}
