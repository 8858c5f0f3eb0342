using System;
using Plugin.BluetoothLE;


namespace Ralvitra.Services.DeviceBluetoothLe.Tokens
{
	/// <summary>
	/// Role a token plays within a command's token list.
	/// </summary>
	public enum TokenType
	{
		Keyword,
		Identifier,
		Position,
		Value
	}

	public interface IToken
	{
		string Value { get; set; }

		byte[] RawValue { get; set; }

		// Craft the raw form of the token, so it doesn't need to be done more than once
		byte[] CraftToken ();

		TokenType Type { get; set; }

		/// <summary>
		/// Place of the token within its command.
		/// </summary>
		int Position { get; set; }
	}
}
