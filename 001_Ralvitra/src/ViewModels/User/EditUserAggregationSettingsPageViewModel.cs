/*
 * Backs the page that changes or removes one stored user aggregation setting, found by the
 * StatisticsId navigation parameter. The first OnNavigatedTo reads that row, loads the inputs and
 * allowed type lists for the row's group the same way the create page does, and then selects the
 * row's input, type, order and color. Save reads the row again, overwrites those four fields and
 * stores it; Delete asks for confirmation and removes the row; both go back to the previous page
 * afterwards. A color chosen on ColorPickerPage arrives through ColorChangedEvent, and the
 * subscription is kept across the trip to that page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.ViewModels.Common;
using Ralvitra.AppResources;
using Ralvitra.ViewModels.Base;
using Ralvitra.Model.Settings;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Ralvitra.Services.DataAccess;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.App;
using System.Collections.ObjectModel;
using AggregationInputType = Ralvitra.ViewModels.Common.AggregationUtils.AggregationInputType;

namespace Ralvitra.ViewModels.User
{
    public class EditUserAggregationSettingsPageViewModel: BasePageViewModel, IEditUserAggregationSettingsPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;
        
        /// <summary>
        /// Records whether OnColorChangedEvent is subscribed, so OnNavigatedTo subscribes only
        /// while this is false.
        /// </summary>
        private bool eventAttached;
        /// <summary>
        /// True only between starting navigation to ColorPickerPage and the next OnNavigatedFrom,
        /// which reads it and then clears it.
        /// </summary>
        private bool colorEngaged;

        /// <summary>
        /// Makes the load in OnNavigatedTo run once, so returning from the color picker does not
        /// overwrite the user's edits with the stored values.
        /// </summary>
        private bool init;

        /// <summary>
        /// Id of the row being edited, written by TryGetValue for StatisticsId; it stays 0 when the
        /// parameter is missing, since TryGetValue writes the default on failure.
        /// </summary>
        private int dbId;
        
        private ObservableCollection<AggregationInput> availableInputs;
        private AggregationInput selectedInput;

        private ObservableCollection<string> colors;
        private string selectedColor;

        private ObservableCollection<AggregationInputType> aggregationTypes;

        private int order;

        private AggregationInputType selectedType;
        
        /// <summary>
        /// Maps each input's Label to its allowed aggregation types; filled once in OnNavigatedTo
        /// and read by the SelectedInput setter.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;

        public EditUserAggregationSettingsPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator ea)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.ea = ea;

            // Empty collections give the bindings something to show until OnNavigatedTo loads the
            // real lists.
            AvailableInputs = new ObservableCollection<AggregationInput>();
            AggregationTypes = new ObservableCollection<AggregationInputType>();
            availableOptions = new Dictionary<string, List<AggregationInputType>>();
            Colors = new ObservableCollection<string>();
            
            PickColorCommand = new DelegateCommand(OnPickColorCommand);
            SaveAggregationCommand = new DelegateCommand(OnSaveAggregationCommand);
            DeleteAggregationCommand = new DelegateCommand(OnDeleteAggregationCommand);
        }
        private async void OnDeleteAggregationCommand()
        {
            try
            {
                bool result = await dialogService.DisplayAlertAsync("Delete Statistic",
                    "Are you sure you want to delete the selected item", "Yes", "No");

                // Removes the row only when the user answers Yes and an id was loaded; with dbId 0
                // the question is still asked but nothing is deleted and the page stays open.
                if (result && dbId != 0)
                {
                    await modelProvider.DeleteUserAggregationSettings(dbId);
                    await navigationService.GoBackAsync();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        
        private async void OnSaveAggregationCommand()
        {
            try
            {
                // Each check shows an alert and returns without touching the stored row.
                if (SelectedInput == null)
                {
                    await dialogService.DisplayAlertAsync("Value Not Set",
                        $" Input not selected", "Ok");
                    return;
                }
                
                if (SelectedType == null)
                {
                    await dialogService.DisplayAlertAsync("Value Not Set",
                        $" Type not selected", "Ok");
                    return;
                }

                // Reading the row again keeps the fields this page does not edit, such as Group
                // and AppSystemId, as they are stored; only input, type, order and color are
                // replaced.
                var save = await modelProvider.GetUserAggregationSettings(dbId);
                save.Input = SelectedInput.Input;
                save.Type = SelectedType.AggType;
                save.Order = Order;
                save.Color = SelectedColor;

                await modelProvider.SaveUserAggregationSettings(save);

                // The row is already saved here, so a failure to go back is only recorded.
                try
                {
                    await navigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void OnPickColorCommand()
        {
            try
            {
                // Set before navigating so the OnNavigatedFrom raised by leaving for the picker
                // keeps the ColorChangedEvent subscription.
                colorEngaged = true;
                await navigationService.NavigateAsync("ColorPickerPage");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (!colorEngaged)
            {
                if (eventAttached)
                {
                    // Leaving for any page other than the picker drops the handler so this page
                    // stops reacting to color changes.
                    ea.GetEvent<ColorChangedEvent>().Unsubscribe(OnColorChangedEvent);
                }
            }
            else
            {
                colorEngaged = false;
            }
            
            base.OnNavigatedFrom(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Guarded by eventAttached so showing the page again after the picker does not add a
            // second handler.
            if (!eventAttached)
            {
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }

            try
            {
                if (!init)
                {
                    init = true;

                    // Without a StatisticsId nothing is loaded, leaving the lists empty and dbId
                    // at 0.
                    if (parameters.TryGetValue<int>("StatisticsId", out dbId))
                    {
                        var option = await modelProvider.GetUserAggregationSettings(dbId);

                        // The stored group decides which AggregationUtils lookups run; this page
                        // offers no way to change the group. Two inputs with the same Label make
                        // Add throw, which ends the load in the catch below.
                        if (option.Group == AggregationGroup.Project)
                        {
                            var inputs = await AggregationUtils.GetProjectInputTypes();

                            AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                            foreach (var ai in AvailableInputs)
                            {
                                var types = await AggregationUtils.GetProjectInputTypes(ai.Input);
                                availableOptions.Add(ai.Label, types);
                            }
                        }
                        else if (option.Group == AggregationGroup.Session)
                        {
                            var inputs = await AggregationUtils.GetSessionInputTypes();

                            AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                            foreach (var ai in AvailableInputs)
                            {
                                var types = await AggregationUtils.GetSessionInputTypes(ai.Input);
                                availableOptions.Add(ai.Label, types);
                            }
                        }
                        else if (option.Group == AggregationGroup.Location)
                        {
                            var inputs = await AggregationUtils.GetLocationInputTypes();

                            AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                            foreach (var ai in AvailableInputs)
                            {
                                var types = await AggregationUtils.GetLocationInputTypes(ai.Input);
                                availableOptions.Add(ai.Label, types);
                            }
                        }

                        // The palette is loaded before the selections below so the stored color
                        // can be matched against it.
                        var appColors = AppColors.ColorPalette;
                        Colors = new ObservableCollection<string>(appColors);
                        
                        // Setting SelectedInput fills AggregationTypes from availableOptions and
                        // selects the first type, so the stored type has to be applied after it.
                        // If the stored type is the second of that input's types, the setter picks
                        // the first and the next line moves the selection to the second.
                        SelectedInput = AvailableInputs.First(g => g.Input == option.Input);
                        // If the stored input, type or color is missing from its list, First
                        // throws, the catch records it, and the values after it keep what they
                        // held before.
                        SelectedType = AggregationTypes.First(k => k.AggType == option.Type);
                        Order = option.Order;
                        // The stored color is matched to a palette entry by exact string
                        // comparison.
                        SelectedColor = Colors.First(g => g == option.Color);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        
        /// <summary>
        /// Null event arguments are ignored and the current color stays.
        /// </summary>
        private void OnColorChangedEvent(ColorChangedEventArgs obj)
        {
            if (obj != null) SelectedColor = obj.Color;
        }
        
        public ObservableCollection<AggregationInput> AvailableInputs
        {
            get => availableInputs;
            set => SetProperty(ref availableInputs, value);
        }

        public AggregationInput SelectedInput
        {
            get => selectedInput;
            set
            {
                // SetProperty runs first so selectedInput already holds the new value when it is
                // used as the lookup key below.
                SetProperty(ref selectedInput, value);

                if (selectedInput != null)
                {
                    // An input whose label has no entry leaves the previous type list and selected
                    // type in place.
                    if (availableOptions.TryGetValue(selectedInput.Label, out var types))
                    {
                        AggregationTypes = new ObservableCollection<AggregationInputType>(types);

                        // A newly chosen input resets SelectedType to its first allowed type; an
                        // empty list makes First throw.
                        SelectedType = AggregationTypes.First();
                    }
                }
            }
        }

        public ObservableCollection<string> Colors
        {
            get => colors;
            set => SetProperty(ref colors, value);
        }

        public string SelectedColor
        {
            get => selectedColor;
            set => SetProperty(ref selectedColor, value);
        }

        public ObservableCollection<AggregationInputType> AggregationTypes
        {
            get => aggregationTypes;
            set => SetProperty(ref aggregationTypes, value);
        }
        
        public int Order
        {
            get => order;
            set => SetProperty(ref order, value);
        }

        public DelegateCommand CreateAggregationCommand { get; }
        
        public AggregationInputType SelectedType
        {
            get => selectedType;
            set => SetProperty(ref selectedType, value);
        }

        public DelegateCommand PickColorCommand { get; }
        
        /// <summary>
        /// Save and Delete commands are created once in the constructor and point at
        /// OnSaveAggregationCommand and OnDeleteAggregationCommand.
        /// </summary>
        public DelegateCommand SaveAggregationCommand { get; }

        public DelegateCommand DeleteAggregationCommand { get; }
    }
}
