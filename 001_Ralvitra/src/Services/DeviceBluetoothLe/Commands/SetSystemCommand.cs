/*
 * Builds a four-token SET SYSTEM command that writes a value to one system property. The public
 * constants name those properties: the system serial number and the serial numbers of the load
 * cell and the three geophones. ReturnsValue is false, and the reply is accepted when its ASCII
 * text holds the acknowledgement with the property name.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
	public class SetSystemCommand : BaseCommand
	{
		public const string SystemSerialNumber = "SerialNumber";
		public const string LoadCellSerialNumber = "LcellSn";
		public const string GeophoneOneSerialNumber = "Geo1Sn";
		public const string GeophoneTwoSerialNumber = "Geo2Sn";
		public const string GeophoneThreeSerialNumber = "Geo3Sn";

		public SetSystemCommand(string systemProperty, string serialNumber)
		{
			this.ReturnsValue = false;
			Tokens = new List<IToken>()
			{
				new BaseToken() { Type = TokenType.Keyword, Value = "SET", Position = 0 },
				new BaseToken() { Type = TokenType.Keyword, Value = "SYSTEM", Position = 1 },
				new BaseToken() { Type = TokenType.Identifier, Value = systemProperty, Position = 2 },
				new BaseToken() { Type = TokenType.Value, Value = serialNumber, Position = 3 }
			};

		}

		public override bool IsValidCommand(List<IToken> tokens)
		{
			// Three or more tokens are accepted, so a list that still carries the value token
			// matches; only the first three values are compared.
			if (tokens.Count >= 3 && 
				tokens[0].Value == Tokens[0].Value && 
				tokens[1].Value == Tokens[1].Value && 
				tokens[2].Value == Tokens[2].Value)
			{
				return true;
			}
			return false;

		}

		public override bool Validate(byte[] response)
		{

			var result = System.Text.Encoding.ASCII.GetString(response);

			// Example: for the property LcellSn the reply must contain "ACK SET SYSTEM LcellSn";
			// the serial number itself is not checked.
			if (result.Contains("ACK SET SYSTEM " + Tokens[2].Value))
			{
				return true;
			}

			return false;
		}
		public override object CommandValue(byte[] response)
		{
			return null;
		}

		public override string ToString()
		{
			return string.Join(" ", Tokens);
		}

	}
}
