/*
 * Backs a page where the user picks an input, an aggregation type and a color for a location, sets
 * an order, and saves the result. On first arrival it takes the location id from the navigation
 * parameters, subscribes to color changes, loads the inputs and caches each input's type options
 * by label. Choosing an input swaps the type list from that cache. Saving checks the selections,
 * hands a new LocationAggregation to the model provider and navigates back. Exceptions in these
 * async paths are logged to App Center Crashes rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.ObjectModel;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.Location;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Mvvm;
using static Ralvitra.AppResources.AppColors;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.ViewModels.Location
{
    public class CreateLocationAggregationPageViewModel : BasePageViewModel, ICreateLocationAggregationPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Becomes true on the first OnNavigatedTo, when the ColorChangedEvent subscription is
        /// made, and stops any later arrival from subscribing or reading the location id again.
        /// </summary>
        private bool eventAttached = false;
        /// <summary>
        /// Set just before opening the color picker, so the OnNavigatedFrom caused by that
        /// navigation keeps the subscription; that OnNavigatedFrom clears it again.
        /// </summary>
        private bool colorEngaged = false;
        /// <summary>
        /// Loading runs only once, because OnNavigatedTo fires again when the user returns from the
        /// color picker.
        /// </summary>
        private bool init = false;
        private ObservableCollection<AggregationInput> availableInputs;
        private AggregationInput selectedInput;
        private ObservableCollection<string> colors;
        private string selectedColor;
        private ObservableCollection<AggregationInputType> aggregationTypes;
        private int order;
        private AggregationInputType selectedType;
        /// <summary>
        /// Maps each input's label to its type options. OnNavigatedTo fills it and the
        /// SelectedInput setter reads it; two inputs with the same label make Add throw, which is
        /// logged and stops loading part way.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;
        /// <summary>
        /// Stays null until a LocationId parameter arrives; the create command refuses to save
        /// without it.
        /// </summary>
        private int? locationId;

        public CreateLocationAggregationPageViewModel(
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

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // For example, when the user opens the picker, colorEngaged is true, so the
            // subscription survives and the flag is reset. When the user leaves for any other
            // reason, the handler is unsubscribed.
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

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!eventAttached)
            {
                // Reads the id only when the parameter is present and is an int, and never
                // replaces an id that is already set.
                if (parameters.TryGetValue("LocationId", out int inLocationId))
                {
                    if (!locationId.HasValue)
                    {
                        this.locationId = inLocationId;
                    }
                }
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }

            try
            {
                if (!init)
                {
                    init = true;
                    // The call without an argument gives the inputs. The call with an input,
                    // below, gives that input's type options.
                    var inputs = await AggregationUtils.GetLocationInputTypes();

                    AvailableInputs = new ObservableCollection<AggregationInput>(inputs);

                    foreach (var ai in AvailableInputs)
                    {
                        var options = await AggregationUtils.GetLocationInputTypes(ai.Input);
                        availableOptions.Add(ai.Label, options);
                    }

                    // Runs after the cache is filled so that the setter can find the options. An
                    // empty input list makes First throw, which is then logged.
                    SelectedInput = (AvailableInputs).First();

                    var t = Ralvitra.AppResources.AppColors.ColorPalette;
                    Colors = new ObservableCollection<string>(t);
                    // The first palette entry is the default until the picker sends a color.
                    SelectedColor = Colors.First();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Receives the color chosen on the picker page; null arguments leave the current color as
        /// it is.
        /// </summary>
        private void OnColorChangedEvent(ColorChangedEventArgs obj)
        {
            if (obj != null)
            {
                SelectedColor = obj.Color;
            }
        }

        private async void OnCreateAggregationCommand()
        {
            try
            {
                // The checks run in this order, and each shows an alert and stops at the first
                // value that is missing.
                if (!locationId.HasValue)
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

                // Order is used exactly as entered, so it is 0 if untouched. GetValueOrDefault
                // cannot fall back here because the id was checked above.
                var loca = new LocationAggregation()
                {
                    Color = SelectedColor,
                    Order = Order,
                    Input = SelectedInput.Input,
                    Type = SelectedType.AggType,
                    LocationId = locationId.GetValueOrDefault()
                };

                await modelProvider.CreateLocationAggregation(loca);

                // The aggregation is already saved at this point, so a failed back navigation is
                // logged separately and does not affect the save.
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
            // After SetProperty, a null input or a label missing from the cache leaves the type
            // list unchanged. Otherwise the list is rebuilt and its first type is selected; an
            // empty option list makes First throw from the setter.
            set
            {
                SetProperty(ref selectedInput, value);
                if (selectedInput is null ||
                    !availableOptions.TryGetValue(selectedInput.Label, out var options)) return;
                AggregationTypes = new ObservableCollection<AggregationInputType>(options);
                SelectedType = AggregationTypes.First();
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

        /// <summary>
        /// Bound to the user's entry; it is copied into the new aggregation's Order when saving.
        /// </summary>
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
