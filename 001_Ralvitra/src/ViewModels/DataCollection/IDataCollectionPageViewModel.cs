/*
 * View model for collecting drops at a location: it shows the paired device and its UI state, lets
 * the user step through and delete drops, choose a load plate diameter from a list, and see the
 * selected drop on an OxyPlot graph. It also carries a notification message with a dismiss command
 * and a flag for data retrieval.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Base;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Location;
using OxyPlot;
using Prism.Commands;

namespace Ralvitra.ViewModels.DataCollection
{
	public interface IDataCollectionPageViewModel : IBaseTabbedPageViewModel
	{
		// Device Information
		PairedEquipment CurrentPairedDevice { get; set; }
		UiStateDevice CurrentDeviceState { get; set; }

		// Drops

		bool DeletingDrop { get; set; }

		// Commands
		DelegateCommand DeleteDropCommand { get; }
		DelegateCommand NextDropCommand { get; }
		DelegateCommand PreviousDropCommand { get; }

		List<string> LoadPlateDiameters { get; set; }
		string LoadPlateDiameter { get; set; }
		string LoadPlateDiameterLabel { get; set; }

		RalvitraDrop SelectedDrop { get; set; }
		RalvitraLocation Location { get; set; }

		// Graph
		PlotModel GraphModel { get; set; }

		//List charts
		ObservableCollection<RalvitraDrop> Drops { get; set; }
		/// <summary>
		/// ShowD2Row and ShowD3Row toggle the D2 and D3 rows of the drop list.
		/// </summary>
		bool ShowD2Row { get; set; }
		bool ShowD3Row { get; set; }
		
		DelegateCommand DismissMessageCommand { get; }

		bool ShowMessage { get; set; }
		bool RetrievingData { get; set; }

		string NotificationMessage { get; set; }

		DelegateCommand CreateLocationCommand { get; }

		void UpdatePlotModel ();
	}
}
