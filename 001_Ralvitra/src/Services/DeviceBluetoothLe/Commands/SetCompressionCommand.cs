/*
 * Builds the command that sets the compression mode, sending the CommpressionType's integer value
 * as the third token. It matches that exact three-token command and accepts any ASCII response
 * that contains its acknowledgement text.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
	public class SetCompressionCommand : BaseCommand
	{
		public SetCompressionCommand(CommpressionType type)
		{
			Tokens = new List<IToken>()
			{
				new BaseToken() { Type = TokenType.Keyword, Value = "SET", Position = 0 },
				new BaseToken() { Type = TokenType.Keyword, Value = "COMPRESSION", Position = 1 },
				new BaseToken() { Type = TokenType.Value, Value = ((int)type).ToString(), Position = 2 },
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

		/// <summary>
		/// Only the acknowledgement text is checked; the mode value is not compared.
		/// </summary>
		public override bool Validate(byte[] response)
		{
			var result = System.Text.Encoding.ASCII.GetString(response);

			if (result.Contains("ACK SET COMPRESSION"))
			{
				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public override object CommandValue(byte[] response)
		{
			// Returns null for any response, since nothing is parsed from it.
			return null;
		}

		public override string ToString()
		{
			// Joins each token's ToString output with single spaces.
			return string.Join(" ", Tokens);
		}

	}
}
