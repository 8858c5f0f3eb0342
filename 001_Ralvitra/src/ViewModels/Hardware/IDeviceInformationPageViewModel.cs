/*
 * View model for a paired device's detail page: battery level with a refresh command, commands for
 * the calibration and setup pages, deleting the device, and a tap counter command.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;

using Ralvitra.Model.Hardware;

namespace Ralvitra.ViewModels.Hardware
{
	public interface IDeviceInformationPageViewModel : IBasePageViewModel
	{
		PairedEquipment Equipment { get; set; }
		double BatteryLevel { get; set; }
		bool LoadingBatteryLevel { get; set; }
		DelegateCommand RefreshBatteryLevelCommand { get; }
		DelegateCommand CalibrationPageCommand { get; }
		DelegateCommand TappedCounterCommand { get; }
		DelegateCommand DeviceSetupPageCommand { get; }
		DelegateCommand DeviceDeleteCommand { get; }
		bool ShowCalibration { get; set; }
	}
}
