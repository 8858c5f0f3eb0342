/*
 * View model listing paired equipment: it reloads the list and selects, pairs or deletes an entry
 * through commands that take the PairedEquipment, and shows the current device with its UI state.
 */
using System.Collections.ObjectModel;

using Ralvitra.ViewModels.Base;
using Prism.Commands;

using Ralvitra.Model.Hardware;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;

namespace Ralvitra.ViewModels.Hardware
{
	public interface IPairedDeviceListPageViewModel : IBasePageViewModel
	{
		bool RefreshingList { get; set; }
		bool SwappingDevices { get; set; }
		bool HasData { get; set; }
		PairedEquipment CurrentPairedDevice { get; set; }
		UiStateDevice CurrentDeviceState { get; set; }

		ObservableCollection<PairedEquipment> PairedDevices { get; set; }
		DelegateCommand<PairedEquipment> PairDeviceCommand { get; }
		DelegateCommand<PairedEquipment> SelectPairedCommand { get; }
		DelegateCommand<PairedEquipment> DeletePairedCommand { get; }
		DelegateCommand LoadPairedDevicesCommand { get; }
        /// <summary>
        /// Unlike PairDeviceCommand, this command takes no equipment argument.
        /// </summary>
        DelegateCommand PairADeviceCommand { get; }
	}
}
