/*
 * Contracts for device commands: each holds tokens, builds a byte payload from them, and validates
 * and decodes the device's byte response.
 */
using Ralvitra.Services.DeviceBluetoothLe.Tokens;
using System.Collections.Generic;

namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
	public enum CommpressionType
	{
		NoCompression,
		HuffmanCompression
	}

	public interface ICommand
	{
		string Guid { get; set; }

		List<IToken> Tokens { get; set; }

		byte[] CraftCommandPayload ();

		bool IsValidCommand (List<IToken> tokens);

		bool Validate (byte[] response);

		bool ReturnsValue { get; set; }

		object CommandValue (byte[] response);
	}

	public interface IContinuousCommand : ICommand
	{
		/// <summary>
		/// Later responses are checked here as a string, whereas Validate takes a byte array.
		/// </summary>
		bool ValidateContinuedResponse (string response);
	}
}
