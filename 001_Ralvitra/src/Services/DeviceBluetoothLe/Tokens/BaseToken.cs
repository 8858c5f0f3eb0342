/*
 * Token with text Value, raw bytes, type and position. CraftToken encodes only Value as UTF-8 and
 * ignores RawValue.
 */
using System;
using System.Text;

namespace Ralvitra.Services.DeviceBluetoothLe.Tokens
{
    public class BaseToken : IToken
    {
        public string Value { get; set; }

        public byte[] RawValue { get; set; }

        public byte[] CraftToken()
        {
            return Encoding.UTF8.GetBytes(Value);
        }

        public TokenType Type { get; set; }

        public int Position { get; set; }
    }
}
