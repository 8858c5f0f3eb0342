/*
 * Builds the three-token SET WINDOW command with a count in milliseconds as its value. It matches
 * that exact command and accepts any ASCII response that contains the window acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
	public class SetWindowCommand : BaseCommand
	{
		public SetWindowCommand(int milisec)
		{

			// The count becomes text through int.ToString, so 500 is sent as the token 500.
			Tokens = new List<IToken>()
			{
				new BaseToken() { Type = TokenType.Keyword, Value = "SET", Position = 0 },
				new BaseToken() { Type = TokenType.Keyword, Value = "WINDOW", Position = 1 },
				new BaseToken() { Type = TokenType.Value, Value = milisec.ToString(), Position = 2 },
			};


		}



		public override bool IsValidCommand(List<IToken> tokens)
		{
			if (tokens.Count == 3 &&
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

			// The echoed window length is not compared, so any SET WINDOW acknowledgement passes.
			if (result.Contains("ACK SET WINDOW"))
			{
				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public override object CommandValue(byte[] response)
		{
			// Returns null for every response; no value is parsed.
			return null;
		}

		public override string ToString()
		{
			return string.Join(" ", Tokens);
		}

	}
}
