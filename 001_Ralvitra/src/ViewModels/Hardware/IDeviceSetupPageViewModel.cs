/*
 * View model for writing identifying data to the selected device. Each value, the device, load
 * cell and three geophone serial numbers, the program date and the version, comes as a triple: the
 * editable value, a Setting busy flag, and a command that writes it. The value types differ:
 * serial numbers and the version are strings, while the program date is a DateTime.
 */
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System;

namespace Ralvitra.ViewModels.Hardware
{
	public interface IDeviceSetupPageViewModel : IBasePageViewModel
	{
		IDevice SelectedDevice { get; set; }

		string DeviceSerialNumber { get; set; }
		bool SettingDeviceSerialNumber { get; set; }
		DelegateCommand SetDeviceSerialNumberCommand { get; }

		string LoadCellSerialNumber { get; set; }
		bool SettingLoadCellSerialNumber { get; set; }
		DelegateCommand SetLoadCellSerialNumber { get; }

		string GeophoneOneSerialNumber { get; set; }
		bool SettingGeophoneOneSerialNumber { get; set; }
		DelegateCommand SetGeophoneOneSerialNumber { get; }

		string GeophoneTwoSerialNumber { get; set; }
		bool SettingGeophoneTwoSerialNumber { get; set; }
		DelegateCommand SetGeophoneTwoSerialNumber { get; }

		string GeophoneThreeSerialNumber { get; set; }
		bool SettingGeophoneThreeSerialNumber { get; set; }
		DelegateCommand SetGeophoneThreeSerialNumber { get; }

		DateTime ProgramDate { get; set; }
		bool SettingProgramDate { get; set; }
		DelegateCommand SetProgramDate { get; }

		string Version { get; set; }
		bool SettingVersion { get; set; }
		DelegateCommand SetVersion { get; }
	}
}
