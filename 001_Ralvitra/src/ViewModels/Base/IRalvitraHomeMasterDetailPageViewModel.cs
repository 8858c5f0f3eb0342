/*
 * View model for the app's main menu page: it holds the open project, the battery level and
 * whether to show it, and the current paired device with its combined UI state, and offers one
 * command for each menu entry.
 */
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Project;
using Ralvitra.Model.Synching;
using Prism.Commands;

namespace Ralvitra.ViewModels.Base
{
	public interface IRalvitraHomeMasterDetailPageViewModel : IBasePageViewModel
	{
		// General Properties
		Ralvitra.Model.Project.Project Project { get; set; }
		double BatteryLevel { get; set; }
		bool ShowBatteryLevel { get; set; }


		// Device Properies
		PairedEquipment CurrentPairedDevice { get; set; }

		UiStateDevice CurrentDeviceState { get; set; }
		// Commands
		DelegateCommand AddDeviceCommand { get; }
		DelegateCommand HomeCommand { get; }
		DelegateCommand MapCommand { get; }
		DelegateCommand ShareCommand { get; }
		DelegateCommand ExportCommand { get; }
		/// <summary>
		/// Tracks the progress of the export command so the menu can show it.
		/// </summary>
		ProcessState ExportCommandState { get; set; }
		DelegateCommand HardwareCommand { get; }
		DelegateCommand SettingsCommand { get; }
		DelegateCommand AboutCommand { get; }
		DelegateCommand ChangeProjectCommand { get; }
	}
}
