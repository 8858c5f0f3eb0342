/*
 * Builds a four-token SET PROGRAM command that writes a value to a named program property; the
 * public constants give the property names offered. ReturnsValue is false, and the command counts
 * as done when the ASCII acknowledgement names the property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
	public class SetProgramCommand : BaseCommand
	{
		public const string UpdateDate = "UpdateDate";
		public const string Version = "Version";
		public const string DropCount = "DropCount";


		public SetProgramCommand(string systemProperty, string value)
		{
			this.ReturnsValue = false;
			Tokens = new List<IToken>()
			{
				new BaseToken() { Type = TokenType.Keyword, Value = "SET", Position = 0 },
				new BaseToken() { Type = TokenType.Keyword, Value = "PROGRAM", Position = 1 },
				new BaseToken() { Type = TokenType.Identifier, Value = systemProperty, Position = 2 },
				new BaseToken() { Type = TokenType.Value, Value = value, Position = 3 }
			};
		}

		/// <summary>
		/// Matches only a list of exactly three tokens whose values equal SET, PROGRAM and this
		/// command's property; the value token is not compared.
		/// </summary>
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

			// Only the property name is checked in the acknowledgement, so a reply echoing a
			// different value still passes.
			if (result.Contains("ACK SET PROGRAM " + Tokens[2].Value))
			{
				return true;
			}

			return false;
		}
		public override object CommandValue(byte[] response)
		{
			// Returns null for any response, since nothing is parsed from it.
			return null;
		}

		public override string ToString()
		{
			return string.Join(" ", Tokens);
		}

	}
}
