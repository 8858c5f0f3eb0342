/*
 * Edits or deletes one stored session aggregation, identified by the StatisticsId navigation
 * parameter. On the first arrival, OnNavigatedTo loads the record and builds the input list, a
 * label-keyed map of types per input and the color palette. It then selects the stored input,
 * type, order and color, in that order. Save reloads the record, overwrites those four fields and
 * stores it; delete asks for confirmation first. Both go back on success, and the color picker
 * returns its choice through ColorChangedEvent, whose subscription survives the trip to the
 * picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.Settings;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Ralvitra.AppResources;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Ralvitra.Model.Location;
using static Ralvitra.ViewModels.Common.AggregationUtils;

namespace Ralvitra.ViewModels.Sessions
{
    /// <inheritdoc cref="BasePageViewModel" />
    /// <inheritdoc cref="IEditSessionAggregationPageViewModel" />
    public class EditSessionAggregationPageViewModel : BasePageViewModel, IEditSessionAggregationPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// Set after the first subscription to ColorChangedEvent, so returning to this page does
        /// not subscribe again.
        /// </summary>
        private bool eventAttached;
        /// <summary>
        /// True only while this page has the color picker open; OnNavigatedFrom reads and clears
        /// it.
        /// </summary>
        private bool colorEngaged;
        /// <summary>
        /// Makes loading run once, even when the page is reached again after the color picker
        /// closes.
        /// </summary>
        private bool init;

        /// <summary>
        /// Primary key of the aggregation being edited. It stays 0 when no StatisticsId was passed,
        /// which the delete command treats as nothing to delete.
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
        /// Maps each input's Label to its offered types; it must be filled before SelectedInput is
        /// set, since the setter reads it.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;

        public EditSessionAggregationPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService, 
            IModelProvider modelProvider,
            IEventAggregator ea)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.ea = ea;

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
                var response = await dialogService.DisplayAlertAsync("Delete Project Statistic",
                    "Are you sure you want to delete the selected item", "Yes", "No");

                // DisplayAlertAsync returns true for the accept button, here Yes; only then, and
                // only with a loaded id, is the record deleted and the page left.
                if (response && dbId != 0)
                {
                    await modelProvider.DeleteSessionAggregation(dbId);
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
                if (SelectedInput == null)
                {
                    await dialogService.DisplayAlertAsync("Value Not Set", " Input not selected", "Ok");
                    return;
                }

                if (SelectedType == null)
                {
                    await dialogService.DisplayAlertAsync("Value Not Set", " Type not selected", "Ok");
                    return;
                }

                // The record is read again rather than kept from loading, so fields this page does
                // not edit, such as the session id, are stored unchanged.
                var aggregationStat = await modelProvider.GetSessionAggregation(dbId);
                aggregationStat.Input = SelectedInput.Input;
                aggregationStat.Type = SelectedType.AggType;
                aggregationStat.Order = Order;
                aggregationStat.Color = SelectedColor;
                
                await modelProvider.SaveSessionAggregation(aggregationStat);
                // A failure going back is reported separately, after the change is already saved.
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
                // Set before navigating so that OnNavigatedFrom, raised as the picker opens, keeps
                // the subscription.
                colorEngaged = true;
                await navigationService.NavigateAsync("ColorPickerPage");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <inheritdoc cref="BasePageViewModel" />
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving for anywhere but the color picker unsubscribes; the trip to the picker only
            // resets the flag.
            if (!colorEngaged)
            {
                if (eventAttached)
                {
                    ea.GetEvent<ColorChangedEvent>().Unsubscribe(OnColorChangedEvent);
                }
            }
            else
            {
                colorEngaged = false;
            }
            base.OnNavigatedFrom(parameters);
        }

        /// <inheritdoc cref="BasePageViewModel" />
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (!eventAttached)
            {
                // Events must only be attached once
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }

            try
            {
                if (!init)
                {
                    init = true;
                    // Without a StatisticsId nothing is loaded and the lists stay empty, and
                    // because init is already set, later arrivals won't try again.
                    if (parameters.TryGetValue("StatisticsId", out dbId))
                    {
                        // Load the stored aggregation
                        var aggregationStat = await modelProvider.GetSessionAggregation(dbId);

                        var inputs = await AggregationUtils.GetSessionInputTypes();
                        AvailableInputs = new ObservableCollection<AggregationInput>(inputs);

                        // Get all the inputs and put it into the dictionary
                        foreach (var ai in AvailableInputs)
                        {
                            // Types are fetched one input at a time; a repeated Label makes Add
                            // throw, and loading stops in the catch.
                            var arr = await AggregationUtils.GetSessionInputTypes(ai.Input);
                            availableOptions.Add(ai.Label, arr);
                        }

                        // Prepare the UI and pass the fields
                        var col = AppColors.ColorPalette;
                        Colors = new ObservableCollection<string>(col);
                        // Order matters here. The SelectedInput setter fills AggregationTypes and
                        // picks its first type, which the next line replaces with the stored type;
                        // Colors must already hold the palette for the color lookup.
                        SelectedInput = AvailableInputs.First(g => g.Input == aggregationStat.Input);
                        SelectedType = AggregationTypes.First(k => k.AggType == aggregationStat.Type);
                        Order = aggregationStat.Order;
                        // The stored color must be in the palette. A color, input or type that
                        // isn't found makes First throw; the catch reports it, and the remaining
                        // fields keep their defaults.
                        SelectedColor = Colors.First(g => g == aggregationStat.Color);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void OnColorChangedEvent(ColorChangedEventArgs obj)
        {
            // A null argument leaves the color as it is.
            if (obj != null)
            {
                SelectedColor = obj.Color;
            }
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
                SetProperty(ref selectedInput, value);
                // After the value is stored, a label found in the map rebuilds AggregationTypes
                // and selects its first entry; a null input or an unknown label leaves the type
                // list as it was.
                if (selectedInput != null && availableOptions.TryGetValue(selectedInput.Label, out var arr))
                {
                    AggregationTypes = new ObservableCollection<AggregationInputType>(arr);
                    SelectedType = AggregationTypes.First();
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

        public DelegateCommand SaveAggregationCommand { get; }

        public DelegateCommand DeleteAggregationCommand { get; }
    }
}
