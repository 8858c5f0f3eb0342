/*
 * Builds the CTRL TRIG request and decodes its binary reply into four sampled signals.
 * ReturnsValue is set so callers expect data back. CommandValue strips a fixed header and trailer
 * and reads the rest as interleaved samples for the load cell and three geophones. These are
 * wrapped in a RawMeasurment together with the untouched reply.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Library;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    /// <inheritdoc />
    public class CtrlTrigCommand : BaseCommand
    {
        public CtrlTrigCommand()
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
                    Value = "TRIG",
                    Position = 1
                }
            };
            ReturnsValue = true;
        }

        /// <inheritdoc />
        public override bool IsValidCommand(List<IToken> tokens)
        {
            if (tokens.Count == 2)
                if (tokens[0].Value == "CTRL" && tokens[1].Value == "TRIG")
                    return true;
            return false;
        }

        /// <inheritdoc />
        public override bool Validate(byte[] response)
        {
            if (System.Text.Encoding.ASCII.GetString(response).Contains("ACK CTRL TRIG"))
                return true;
            return false;
        }

        /// <inheritdoc />
        public override object CommandValue(byte[] response)
        {
            var sessionBytes = new List<byte>();

            // Skips the first 8 and last 13 bytes. A 101-byte reply leaves indices 8 to 87, which
            // is 80 bytes, and a reply of 21 bytes or fewer leaves none, giving empty signals.
            for (var index = 8; index < response.Length - 13; index++) sessionBytes.Add(response[index]);


            var loadCellList = new List<double>();
            var geophoneList1 = new List<double>();
            var geophoneList2 = new List<double>();
            var geophoneList3 = new List<double>();

            // Each 8-byte record holds four 16-bit samples in the order load cell, geophone one,
            // two, three. The sample bytes must be a multiple of 8, or indexing past the end of
            // the list throws.
            for (var j = 0; j < sessionBytes.Count; j += 8)
            {
                // Swapping the two bytes before BitConverter makes it read them big-endian on a
                // little-endian host: bytes 0x01 0x02 give 0x0102, which is 258.
                var lc = System.BitConverter.ToInt16(new[] {sessionBytes[j + 1], sessionBytes[j]}, 0);
                var g1 = System.BitConverter.ToInt16(new[] {sessionBytes[j + 3], sessionBytes[j + 2]}, 0);
                var g2 = System.BitConverter.ToInt16(new[] {sessionBytes[j + 5], sessionBytes[j + 4]}, 0);
                var g3 = System.BitConverter.ToInt16(new[] {sessionBytes[j + 7], sessionBytes[j + 6]}, 0);
                loadCellList.Add(lc);
                geophoneList1.Add(g1);
                geophoneList2.Add(g2);
                geophoneList3.Add(g3);
            }

            var raw = new RawMeasurment {DevicePayload = response,
                LoadCellSignal = new Signal(loadCellList.ToArray(), 25), GeophoneOneSignal = new Signal(geophoneList1.ToArray(), 25), GeophoneTwoSignal = new Signal(geophoneList2.ToArray(), 25),
                GeophoneThreeSignal = new Signal(geophoneList3.ToArray(), 25) };
            return raw;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Join(" ", Tokens);
        }
    }
}
