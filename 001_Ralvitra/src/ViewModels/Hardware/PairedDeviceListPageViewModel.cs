/*
 * Lists the stored paired devices and lets the user view, delete or switch to one of them.
 * OnPageLoad reads the app settings and the stored equipment, moves the last-used device out of
 * the list into CurrentPairedDevice so it can be shown on its own, and puts the rest into
 * PairedDevices. It also sets CurrentDeviceState from the auto-connect service. Pair stops that
 * service, sets the chosen device as the one in use, reloads the list and then starts the service
 * again. Delete asks for confirmation, removes the device and resets the last-used id if it
 * pointed at that device. While the page is visible the view model listens to the service's state
 * and mode events.
 */
using System;
using Prism;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Events;
using Prism.Logging;
using Prism.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.Services.DataAccess;
using Ralvitra.Model.App;
using Ralvitra.Model.Hardware;
using Ralvitra.ViewModels.Base;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq.Expressions;
using Plugin.BluetoothLE;

namespace Ralvitra.ViewModels.Hardware
{
    public class PairedDeviceListPageViewModel: BasePageViewModel, IPairedDeviceListPageViewModel
    {
        // locals
        private readonly INavigationService navigationService;
        private readonly IAutoConectService bleService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// Set for the whole of OnPageLoad so a second call made during a load returns at once.
        /// </summary>
        private bool refrshingList;
        private bool hasData;
        private bool swappingDevices;
        private ObservableCollection<PairedEquipment> pairedDevices;
        private PairedEquipment currentPairedDevice;

        /// <summary>
        /// Backing field for CurrentDeviceState. OnPageLoad, the two service event handlers and a
        /// successful pair all set it.
        /// </summary>
        private UiStateDevice currentDeviceState;

        public PairedDeviceListPageViewModel(INavigationService navigationService, IAutoConectService bleService, IModelProvider modelProvider, IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.bleService = bleService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.PairedDevices = new ObservableCollection<PairedEquipment>();
            this.LoadPairedDevicesCommand = new DelegateCommand(OnLoadPairedDevicesCommand);
            this.PairADeviceCommand = new DelegateCommand(OnPairADeviceCommand);
            this.PairDeviceCommand = new DelegateCommand<PairedEquipment>(OnPairDeviceCommand);
            this.SelectPairedCommand = new DelegateCommand<PairedEquipment>(OnSelectPairedCommand);
            this.DeletePairedCommand = new DelegateCommand<PairedEquipment>(OnDeletePairedCommand);
        }

        /// <summary>
        /// Called when we want to delete a paired device and any device activities associated with that device
        /// </summary>
        private async void OnDeletePairedCommand(PairedEquipment obj)
        {
            // are we sure we want to delete this device
            if(obj != null)
            {
                // The prompt shows the device serial number. The result is true only when the user
                // taps "Yes".
                var result =  await this.dialogService.DisplayAlertAsync("Delete Paired Device", $"Are you sure you want to delete {obj.DeviceSn}", "Yes","No");

                if (result)
                {
                    try
                    {
                        // load the app settings so we can clear the last selected device
                        var appsettings = await this.modelProvider.GetApplicationSettings();

                        // Settings are loaded before the delete and saved after it, only when the
                        // deleted device was the last used one.
                        var state = await this.modelProvider.DeletePairedEquipment(obj.PairedEquipmentId);

                        // The id is reset only when the delete succeeded and matched it. The new
                        // value 0 is what OnPageLoad treats as no last-used device, since it
                        // checks for an id greater than 0.
                        if (state && appsettings.LastUsedDeviceId == obj.PairedEquipmentId)
                        {
                            // remvoe that we are using this device from the app settings
                            appsettings.LastUsedDeviceId = 0;
                            await this.modelProvider.SaveAppSettings(appsettings);
                        }

                        // A false result from the delete leaves the list as it is and shows no
                        // alert.
                        if (state)
                        {
                            // refresh our list
                            await OnPageLoad();
                        }
                    }
                    catch(Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                
            }
        }
        private async void OnSelectPairedCommand(PairedEquipment obj)
        {
            if(obj != null)
            {
                // navigate to the device info
                var parameters = new NavigationParameters();
                // The chosen equipment is passed under the key "Equipment" to the information
                // page.
                parameters.Add("Equipment", obj);

                try
                {
                    await this.navigationService.NavigateAsync($"DeviceInformationPage", parameters);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        private async void OnPairDeviceCommand(PairedEquipment obj)
        {
            if (obj != null)
            {
                // SwappingDevices stays true for the whole swap, including the stop and restart of
                // the service.
                this.SwappingDevices = true;
                this.PairDeviceCommand.RaiseCanExecuteChanged();
                try
                {
                    // stop the auto connect ble service if it is running
                    await this.bleService.Stop();

                    // swap our pair device command
                    var state = await this.bleService.PairDeviceCommand(obj);
                    // True means the chosen device is now the one in use, and the reload moves it
                    // into CurrentPairedDevice.
                    if (state)
                    {
                        try
                        {
                            await OnPageLoad();
                            // The service was stopped above and has not been started yet, so the
                            // state is shown as Disconnected.
                            this.CurrentDeviceState = DeviceStateUtils.GetUiState(ServiceState.Disconnected);


                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }

                    }
                    else
                    {
                        // Restarting the service below also happens on this path.
                        await this.dialogService.DisplayAlertAsync("Device setup", "This device was not set as default", "Ok");
                    }

                    // start the auto connect ble service
                    await this.bleService.Start();
                }
                catch (Exception ex)
                {
                    // If stop, pair or restart throws, the service is started again in its own try
                    // block so a failed restart is only logged and the alert still appears.
                    this.SwappingDevices = false;
                    this.PairDeviceCommand.RaiseCanExecuteChanged();
                    Crashes.TrackError(ex);
                    try
                    {
                        await this.bleService.Start();
                    }
                    catch (Exception startEx)
                    {
                        Crashes.TrackError(startEx);
                    }
                    await this.dialogService.DisplayAlertAsync("Device setup", "This device was not set as default", "Ok");
                }

                // Both paths reach this point, so SwappingDevices always ends false.
                this.SwappingDevices = false;
                this.PairDeviceCommand.RaiseCanExecuteChanged();

            }
        }
        private async void OnPairADeviceCommand()
        {
            try
            {
                await this.navigationService.NavigateAsync($"PairDevicePage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private async void OnLoadPairedDevicesCommand()
        {
            await OnPageLoad();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The list is loaded before the handlers are attached. Those handlers can change
            // CurrentDeviceState later, after OnPageLoad has set it.
            await OnPageLoad();

            if (this.bleService != null)
            {
                // Attached here and detached in OnNavigatedFrom, so each visit to the page adds
                // one pair of handlers and removes them when it is left.
                this.bleService.StateChanged += BleService_StateChanged;
                this.bleService.DeviceModeChanged += BleService_DeviceModeChanged;
            }


        }


        /// <summary>
        /// A mode change from the service is turned into the UI state through DeviceStateUtils.
        /// </summary>
        private void BleService_DeviceModeChanged(object sender, DeviceMode e)
        {
            this.CurrentDeviceState = DeviceStateUtils.GetUiState(e);
        }

        private void BleService_StateChanged(object sender, ServiceState e)
        {
            if (this.bleService != null)
            {
                this.CurrentDeviceState = DeviceStateUtils.GetUiState(e);
            } 
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (this.bleService != null)
            {
                this.bleService.StateChanged -= BleService_StateChanged;
                this.bleService.DeviceModeChanged -= BleService_DeviceModeChanged;
            }
        }

        private async Task OnPageLoad()
        {
            // A call made while a load is running returns without loading again.
            if (!RefreshingList)
            {
                this.RefreshingList = true;
                IQueryable<PairedEquipment> result;
                AppSettings appsettings;
                // load our previous devices
                try
                {
                    this.LoadPairedDevicesCommand.RaiseCanExecuteChanged();

                    appsettings = await this.modelProvider.GetApplicationSettings();
                    result = await this.modelProvider.GetPairedEquipments();
                    // When nothing is stored, the else branch below clears all three properties.
                    if (result.Any())
                    {
                        var r = result.ToList();

                        // to display this itme at the top we want to sepearte that object from the list
                        if(appsettings.LastUsedDeviceId > 0)
                        {
                            // Example: stored ids 3, 5 and 7 with LastUsedDeviceId 5 give
                            // CurrentPairedDevice 5 and PairedDevices 3 and 7. If id 5 has been
                            // deleted, CurrentPairedDevice is null and all three stay in the list.
                            CurrentPairedDevice = r.FirstOrDefault(k => k.PairedEquipmentId == appsettings.LastUsedDeviceId);
                            if(CurrentPairedDevice != null)
                            {
                                r.Remove(CurrentPairedDevice);
                            }
                        }
                        else
                        {
                            CurrentPairedDevice = null;
                        }

                        // Counts only the devices left after the last-used one is removed. With
                        // one stored device that is also the last-used one, HasData is false while
                        // CurrentPairedDevice is set.
                        this.HasData = r.Any();

                        // The collection is replaced rather than edited, so the binding sees one
                        // property change.
                        this.PairedDevices = new ObservableCollection<PairedEquipment>(r);
                    }
                    else
                    {
                        // PairedDevices is emptied when the store is empty.
                        this.PairedDevices = new ObservableCollection<PairedEquipment>();
                        this.CurrentPairedDevice = null;
                        this.HasData = false;
                    }

                    if (this.bleService != null)
                    {
                        // While the service is connected the device's own state is shown;
                        // otherwise the service's connection state is shown.
                        if (this.bleService.State == ServiceState.Connected)
                        {
                            this.CurrentDeviceState = DeviceStateUtils.GetUiState(bleService.DeviceState);
                        }
                        else
                        {
                            this.CurrentDeviceState = DeviceStateUtils.GetUiState(bleService.State);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error the previous list and state are left as they were, and the
                    // flag below is still reset.
                    Crashes.TrackError(ex);
                    
                }
                this.RefreshingList = false;
                this.LoadPairedDevicesCommand.RaiseCanExecuteChanged();

            }

        }

        public bool RefreshingList
        {
            get
            {
                return refrshingList;
            }
            set
            {
                SetProperty(ref refrshingList, value);
            }
        }

        public ObservableCollection<PairedEquipment> PairedDevices 
        { 
            get
            {
                return this.pairedDevices;
            }
            set
            {
                SetProperty(ref this.pairedDevices, value);
            }
        }

        /// <summary>
        /// Contains our current paired device with this app, Generally this is pinned to the top of the list/view
        /// </summary>
        public PairedEquipment CurrentPairedDevice
        {
            get { return this.currentPairedDevice; }
            set
            {
                SetProperty(ref this.currentPairedDevice, value);
            }
        }



        /// <summary>
        /// Used to capture when the user selects a paired device, so we can perform some action
        /// </summary>
        public DelegateCommand<PairedEquipment> SelectPairedCommand { get; }
        /// <summary>
        /// Used if we are deleting a paired device
        /// </summary>
        public DelegateCommand<PairedEquipment> DeletePairedCommand { get; }

        /// <summary>
        /// Used to perform an operation to set the selected device as the pair device to use
        /// </summary>
        public DelegateCommand<PairedEquipment> PairDeviceCommand { get; }

        /// <summary>
        /// Called to load the paired devices to the list
        /// </summary>
        public DelegateCommand LoadPairedDevicesCommand { get;  }

        /// <summary>
        /// A helper for determining if we have any data or not
        /// </summary>
        public bool HasData
        {
            get { return this.hasData; }
            set
            {
                SetProperty(ref this.hasData, value);
            }
        }

        public DelegateCommand PairADeviceCommand { get; }

        public UiStateDevice CurrentDeviceState
        {
            get { return this.currentDeviceState; }
            set
            {
                SetProperty(ref this.currentDeviceState, value);
            }
        }

        public bool SwappingDevices
        {
            get { return this.swappingDevices; }
            set
            {
                SetProperty(ref this.swappingDevices, value);
            }
        }
    }
}
