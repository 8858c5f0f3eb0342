/*
 * Backs the page that adds a user aggregation setting: the user picks an input, one of the
 * aggregation types allowed for that input, an order number and a color, and the result is stored
 * through IModelProvider. On the first OnNavigatedTo it reads the group from the navigation
 * parameters, asks AggregationUtils for that group's inputs and, for each input, the types allowed
 * for it, and keeps those type lists keyed by input label. Choosing an input swaps the type list
 * and selects its first entry. The color comes from the palette list or from ColorPickerPage,
 * whose choice arrives as a ColorChangedEvent, so the subscription has to outlive the trip to that
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.ViewModels.Common;
using Ralvitra.AppResources;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Services.DataAccess;
using Ralvitra.Model.Settings;
using System.Collections.ObjectModel;
using AggregationInputType = Ralvitra.ViewModels.Common.AggregationUtils.AggregationInputType;

namespace Ralvitra.ViewModels.User
{
    /// <summary>
    /// Holds the form state across the trip to ColorPickerPage; init, eventAttached and
    /// colorEngaged keep the page from reloading its lists or losing its subscription when it is
    /// shown again.
    /// </summary>
    public class CreateUserAggregationSettingsPageViewModel : BasePageViewModel, ICreateUserAggregationSettingsPageViewModel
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
        /// which reads it to keep the subscription and then clears it.
        /// </summary>
        private bool colorEngaged;

        /// <summary>
        /// Makes the load in OnNavigatedTo run once, so returning from the color picker keeps the
        /// user's choices instead of resetting them.
        /// </summary>
        private bool init;

        private ObservableCollection<AggregationInput> availableInputs;
        private AggregationInput selectedInput;

        private ObservableCollection<string> colors;
        private string selectedColor;

        private ObservableCollection<AggregationInputType> aggregationTypes;

        /// <summary>
        /// Stored as entered; nothing in this class checks its range or compares it with other
        /// settings.
        /// </summary>
        private int order;

        /// <summary>
        /// Set from the AggregationGroup navigation parameter and copied into the new setting on
        /// create.
        /// </summary>
        private AggregationGroup selectedGroup;
        private AggregationInputType selectedType;

        /// <summary>
        /// Maps each input's Label to the aggregation types allowed for it; filled once in
        /// OnNavigatedTo and read by the SelectedInput setter.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;

        public CreateUserAggregationSettingsPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator ea)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.ea = ea;

            // Empty collections give the bindings something to show until the asynchronous load in
            // OnNavigatedTo replaces them.
            AvailableInputs = new ObservableCollection<AggregationInput>();
            AggregationTypes = new ObservableCollection<AggregationInputType>();
            availableOptions = new Dictionary<string, List<AggregationInputType>>();
            Colors = new ObservableCollection<string>();

            CreateAggregationCommand = new DelegateCommand(OnCreateAggregationCommand);
            PickColorCommand = new DelegateCommand(OnPickColorCommand);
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

                    // The group arrives as an int and is cast to AggregationGroup; with no
                    // parameter the setting is created for the Project group.
                    if (parameters.TryGetValue<int>("AggregationGroup", out var groupInt))
                    {
                        var group = (AggregationGroup)groupInt;
                        selectedGroup = group;
                    }
                    else
                    {
                        selectedGroup = AggregationGroup.Project;
                    }

                    // Each branch fills AvailableInputs and then asks for the allowed types per
                    // input: inputs labelled A and B give availableOptions {A: typesOfA, B:
                    // typesOfB}. Two inputs with the same Label make Add throw, which ends the
                    // load in the catch below.
                    if (selectedGroup == AggregationGroup.Project)
                    {
                        var inputs = await AggregationUtils.GetProjectInputTypes();

                        AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                        foreach (var ai in AvailableInputs)
                        {
                            var types = await AggregationUtils.GetProjectInputTypes(ai.Input);
                            availableOptions.Add(ai.Label, types);
                        }
                    }
                    else if (selectedGroup == AggregationGroup.Session)
                    {
                        var inputs = await AggregationUtils.GetSessionInputTypes();

                        AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                        foreach (var ai in AvailableInputs)
                        {
                            var types = await AggregationUtils.GetSessionInputTypes(ai.Input);
                            availableOptions.Add(ai.Label, types);
                        }
                    }
                    else if (selectedGroup == AggregationGroup.Location)
                    {
                        var inputs = await AggregationUtils.GetLocationInputTypes();

                        AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                        foreach (var ai in AvailableInputs)
                        {
                            var types = await AggregationUtils.GetLocationInputTypes(ai.Input);
                            availableOptions.Add(ai.Label, types);
                        }
                    }

                    // Has to follow the branches above, because the SelectedInput setter reads
                    // availableOptions to fill AggregationTypes and pick a type. If no branch
                    // matched or the group has no inputs, First throws and the catch records it.
                    SelectedInput = AvailableInputs.First();

                    var appColors = AppColors.ColorPalette;
                    Colors = new ObservableCollection<string>(appColors);

                    // Defaults to the first palette color; a later ColorChangedEvent replaces it.
                    SelectedColor = Colors.First();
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
            if (obj != null)
                SelectedColor = obj.Color;
        }

        private async void OnCreateAggregationCommand()
        {
            try
            {
                // Each check shows an alert and returns, so nothing is written until both an input
                // and a type are chosen.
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

                // The new row is tied to the app system record returned here through its
                // AppSystemId.
                var system = await modelProvider.GetAppSystem();

                var setting = new UserAggregationSettings()
                {
                    Group = selectedGroup,
                    Color = SelectedColor,
                    Order = Order,
                    Input = SelectedInput.Input,
                    Type = SelectedType.AggType,
                    AppSystemId = system.AppSystemId
                };

                await modelProvider.CreateUserAggregationSettings(setting);

                // The row is already stored at this point, so a navigation failure is only
                // recorded and the setting remains.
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
    }
}
