/*
 * Drives a form that builds one new aggregation for a session: the user picks an input, one of the
 * types offered for that input, a color and an order, and the create command stores them as a
 * SessionAggregation and goes back. OnNavigatedTo reads the session id and fills the input list, a
 * label-keyed map of types per input and the color palette, each once. The SelectedInput setter
 * then refills the type list from that map. A trip to the color picker keeps the ColorChangedEvent
 * subscription alive, so the chosen color returns through OnColorChangedEvent.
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
using static Ralvitra.ViewModels.Common.AggregationUtils;

namespace Ralvitra.ViewModels.Sessions
{
    /// <inheritdoc cref="BasePageViewModel" />
    /// <inheritdoc cref="ICreateSessionAggregationPageViewModel" />
    public class CreateSessionAggregationPageViewModel : BasePageViewModel, ICreateSessionAggregationPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// Set once the ColorChangedEvent subscription is made; it also gates reading SessionId, so
        /// the id is taken only on the first arrival at this page.
        /// </summary>
        private bool eventAttached;
        /// <summary>
        /// True only while this page has the color picker open, so leaving for the picker keeps the
        /// subscription that carries the chosen color back.
        /// </summary>
        private bool colorEngaged;
        private bool init;

        private ObservableCollection<AggregationInput> availableInputs;
        private AggregationInput selectedInput;
        private ObservableCollection<string> colors;
        private string selectedColor;
        private ObservableCollection<AggregationInputType> aggregationTypes;
        private int order;
        private AggregationInputType selectedType;

        /// <summary>
        /// Maps each input's Label to the types offered for it. It is filled once in OnNavigatedTo
        /// and read by the SelectedInput setter, so labels must be unique or Add throws and loading
        /// stops in the catch.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;

        /// <summary>
        /// Null until OnNavigatedTo finds a SessionId parameter; the create command refuses to
        /// store anything while it has no value.
        /// </summary>
        private int? sessionId;

        public CreateSessionAggregationPageViewModel(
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

            CreateAggregationCommand = new DelegateCommand(OnCreateAggregationCommand);
            PickColorCommand = new DelegateCommand(OnPickColorCommand);
        }

        /// <summary>
        /// As an async void handler its exceptions can't reach a caller, so navigation failures are
        /// only reported to Crashes. The flag is set before navigating so that OnNavigatedFrom,
        /// raised as the picker opens, sees it.
        /// </summary>
        private async void OnPickColorCommand()
        {
            try
            {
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
            // Leaving for any page except the color picker drops the subscription; leaving for the
            // picker only clears the flag, so the next departure unsubscribes.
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
                // Retrieve the SessionId from parameters
                parameters.TryGetValue("SessionId", out sessionId);

                // Events must only be attached once
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }

            try
            {
                if (!init)
                {
                    // A page can and may navigate onto itself multiple times, don't load this multiple times
                    init = true;

                    // Get the AggregationOptions from the static helper class
                    var inputs = await AggregationUtils.GetSessionInputTypes();
                    AvailableInputs = new ObservableCollection<AggregationInput>(inputs);
                    // Each input's types are awaited one at a time, and all must be in the map
                    // before SelectedInput is set below, because its setter reads the map to fill
                    // AggregationTypes.
                    foreach (var ai in AvailableInputs)
                    {
                        var arr = await AggregationUtils.GetSessionInputTypes(ai.Input);
                        availableOptions.Add(ai.Label, arr);
                    }

                    // Select the first available option
                    SelectedInput = AvailableInputs.First();

                    // Prepare the UI Colors
                    var col = AppColors.ColorPalette;
                    Colors = new ObservableCollection<string>(col);
                    SelectedColor = Colors.First();
                }
            }
            catch (Exception e)
            {
                // An empty input list or palette makes First throw; the exception is reported and
                // the page keeps whatever was filled before it.
                Crashes.TrackError(e);
            }
        }

        private void OnColorChangedEvent(ColorChangedEventArgs obj)
        {
            // A null argument leaves the current color unchanged.
            if (obj != null)
            {
                SelectedColor = obj.Color;
            }
        }

        private async void OnCreateAggregationCommand()
        {
            try
            {
                // Checks run in the order session id, input, type; the first missing value shows
                // its alert and nothing is stored.
                if (!sessionId.HasValue)
                {
                    await dialogService.DisplayAlertAsync("Value Not Set", " Page error, navigate back", "Ok");
                    return;
                }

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

                await modelProvider.GetApplicationSettings();

                // The color is the current SelectedColor, which may still be the palette's first
                // entry. GetValueOrDefault yields the real id here, since the HasValue check above
                // has already passed.
                var aggregationStat = new SessionAggregation
                {
                    Color = SelectedColor,
                    Order = Order,
                    Input = SelectedInput.Input,
                    Type = SelectedType.AggType,
                    SessionId = sessionId.GetValueOrDefault(),
                };

                await modelProvider.CreateSessionAggregation(aggregationStat);
                // Navigation has its own try, so a failure going back is reported after the
                // aggregation is already stored rather than taken for a failed save.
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
                // SetProperty stores the value first. A label found in the map rebuilds the type
                // list and picks its first entry, overwriting any earlier SelectedType; a null
                // input or an unknown label leaves the previous types and type in place.
                SetProperty(ref selectedInput, value);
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
    }
}
