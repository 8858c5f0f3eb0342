using System;
using System.Threading;
using Ralvitra.Services.DeviceBluetoothLe.Commands;

namespace Ralvitra.Services.DeviceBluetoothLe.Device
{
	/// <summary>
	/// States of the device's arm cycle, from arming through data retrieval to disarming.
	/// ArmedState holds the current one.
	/// </summary>
	public enum DeviceConnectedArmStates
	{
		Idle,
		Arming,
		Armed,
		RetrivingData,
		Disarming
	}

	/// <summary>
	/// These delegates match the signatures of the EventHandler types used by the events below.
	/// </summary>
	public delegate void ArmStateDelegate(object sender, DeviceConnectedArmStates e);
	public delegate void DropMeasuredDelegate(object sender, DeviceBluetoothLe.Calibration.RawMeasurment e);


	/// <summary>
	/// Api service to act on our hardware-device
	/// </summary>
	public interface IHardwareApiService
	{
		/// <summary>
		/// Ctrls the LED.
		/// </summary>
		/// <param name="on">If set to <c>true</c> on.</param>
		/// <param name="onMilisec">LED is on in miliseconds.</param>
		/// <param name="offMilisec">LED is off in miliseconds.</param>
		/// <param name="token">Token.</param>
		/// <param name="doneAction">Done action.</param>
		/// <param name="failedAction">Failed action.</param>
		System.Threading.Tasks.Task<bool> CtrlLed(bool on, int onMilisec, int offMilisec, CancellationToken token,
			Action<object> doneAction, Action failedAction);

		/// <summary>
		/// Raised with the new state each time the arm state changes. RegisterArmStateDelegate and
		/// UnRegisterArmStateDelegate add and remove handlers for it.
		/// </summary>
		event EventHandler<DeviceConnectedArmStates> ArmStateChaged;
		/// <summary>
		/// Raised with the raw measurement of a drop. RegisterDropMeasuredDelegate and
		/// UnRegisterDropMeasuredDelegate add and remove handlers for it.
		/// </summary>
		event EventHandler<DeviceBluetoothLe.Calibration.RawMeasurment> DropMeasured;
		DeviceConnectedArmStates ArmedState { get; }
		/// <summary>
		/// The calibration argument may be left out; it then defaults to null. The returned bool
		/// reports the outcome.
		/// </summary>
		System.Threading.Tasks.Task<bool> CtrlArmCompressed(Ralvitra.Model.Settings.UserDeviceSettings deviceSettings, Calibration calibration = null);

		/// <summary>
		/// Aborts the arming process
		/// </summary>
		System.Threading.Tasks.Task<bool> CtrlAbort();

		/// <summary>
		/// Allows other parties to handle drop measurments
		/// </summary>
		/// <param name="del">Del.</param>
		void RegisterDropMeasuredDelegate(EventHandler<DeviceBluetoothLe.Calibration.RawMeasurment> del);

		/// <summary>
		/// Unregister a party from DropMeasured
		/// </summary>
		/// <param name="del">Del.</param>
		void UnRegisterDropMeasuredDelegate(EventHandler<DeviceBluetoothLe.Calibration.RawMeasurment> del);

		/// <summary>
		/// Subscribes a party to the connected device ArmState changes
		/// </summary>
		/// <param name="state">State.</param>
		void RegisterArmStateDelegate(EventHandler<DeviceConnectedArmStates> state);

		/// <summary>
		/// Unsubscribes a party from the connected devices arm state
		/// </summary>
		/// <param name="state">State.</param>
		void UnRegisterArmStateDelegate(EventHandler<DeviceConnectedArmStates> state);
	}
}
