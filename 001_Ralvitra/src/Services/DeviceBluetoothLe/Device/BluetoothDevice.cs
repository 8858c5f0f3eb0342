using System;
using System.Threading;

namespace Ralvitra.Services.DeviceBluetoothLe.Device
{
	public enum DeviceState
	{
		Disconnected,
		Disconnecting,
		Connected,
		Connecting
	}

	/// <summary>
	/// A connectable device. Outgoing data goes through Write; incoming bytes are handed to the
	/// Read delegate.
	/// </summary>
	public interface IDevice
	{
		string Name { get; set; }
		string Uuid { get; set; }

		DeviceState ConnectState { get; }

		// Methods
		void Connect();

		void Disconnect();

		bool Configured { get; }
		// Events
		event EventHandler<DeviceState> StateChanged;

		/// <summary>
		/// Write the given data to the device
		/// </summary>
		/// <returns><c>true</c>, if was associated with a device, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="bytes">Bytes.</param>
		bool Write(string id, byte[] bytes, CancellationToken token);

		/// <summary>
		/// Set by the owner to receive each block of bytes the device sends.
		/// </summary>
		HandleReadDelegate Read { get; set; }
	}

	public delegate void HandleReadDelegate(byte[] data);
}
