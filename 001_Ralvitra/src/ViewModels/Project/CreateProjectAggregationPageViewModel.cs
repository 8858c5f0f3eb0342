/*
 * Collects one project aggregation (an input, an aggregation type, a color and an order) and saves
 * it for the project stored as LastProjectId in the application settings. On the first arrival it
 * loads the inputs, then loads each input's allowed types into availableOptions keyed by the
 * input's Label, then selects the first input and the first palette color. Picking an input
 * refills AggregationTypes from that dictionary and selects its first type. A color can also
 * arrive through ColorChangedEvent from the color picker page, and colorEngaged keeps that
 * subscription alive during the trip there and back.
 */
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.Project;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Ralvitra.ViewModels.Project
{
    public class CreateProjectAggregationPageViewModel : BasePageViewModel, ICreateProjectAggregationPageViewModel
    {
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
                // Types come only from the dictionary filled on first arrival; a null input or a
                // label with no entry leaves AggregationTypes and SelectedType as they were.
                if(selectedInput != null && availableOptions.TryGetValue(selectedInput.Label, out List<AggregationInputType> result))
                {
                    AggregationTypes = new ObservableCollection<AggregationInputType>(result);
                    // The first type is preselected so a type is set without user action; First
                    // throws if the list for this label is empty.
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

        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;

        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// Makes OnNavigatedTo subscribe to ColorChangedEvent only once.
        /// </summary>
        private bool eventAttached = false;

        /// <summary>
        /// Set just before opening the color picker so the OnNavigatedFrom raised by that
        /// navigation keeps the subscription; that OnNavigatedFrom clears the flag again.
        /// </summary>
        private bool colorEngaged = false;
        /// <summary>
        /// Turned true on the first OnNavigatedTo so that returning from the color picker does not
        /// reload the lists and overwrite the user's choices.
        /// </summary>
        private bool init;

        private ObservableCollection<AggregationInput> availableInputs;
        private AggregationInput selectedInput;
        private ObservableCollection<string> colors;

        private string selectedColor;
        private ObservableCollection<AggregationInputType> aggregationTypes;

        private int order;
        private AggregationInputType selectedType;
        /// <summary>
        /// The SelectedInput setter reads this map, so it must be filled before an input is
        /// selected.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;

        public CreateProjectAggregationPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator ea)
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
                this.colorEngaged = true;
                await this.navigationService.NavigateAsync("ColorPickerPage");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving for any page but the color picker drops the subscription; leaving for the
            // picker only resets the flag, so the color chosen there still reaches
            // OnColorChangedEvent.
            if (!colorEngaged)
            {
                if (eventAttached)
                {
                    ea.GetEvent<ColorChangedEvent>().Unsubscribe(OnColorChangedEvent);
                }
            }
            else
            {
                this.colorEngaged = false;
            }
            base.OnNavigatedFrom(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!eventAttached)
            {
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }

            try
            {
                if(!init)
                {
                    init = !init;
                    // The call without an argument supplies the inputs; the call with ai.Input
                    // supplies the types offered for that input.
                    var userAggregationSettings = await AggregationUtils.GetProjectInputTypes();
                    AvailableInputs = new ObservableCollection<AggregationInput>(userAggregationSettings);
                    foreach (var ai in AvailableInputs)
                    {
                        var options = await AggregationUtils.GetProjectInputTypes(ai.Input);
                        // Add throws on a repeated Label; the catch below logs it and skips the
                        // remaining setup, and because init is already true it is not retried.
                        availableOptions.Add(ai.Label, options);
                    }

                    // Selecting only after the dictionary is full lets the setter find the types;
                    // with no inputs First throws and the catch logs it.
                    SelectedInput = AvailableInputs.First();

                    var palette = AppResources.AppColors.ColorPalette;
                    Colors = new ObservableCollection<string>(palette);
                    SelectedColor = Colors.First();
                }
            }
            catch(Exception e)
            {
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
                // Each check shows an alert and returns without saving; color and order are not
                // checked, so a null color or the default order 0 is saved as it is.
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

                // A missing LastProjectId becomes project id 0 through GetValueOrDefault.
                var settings = await modelProvider.GetApplicationSettings();
                var pa = new ProjectAggregation
                {
                    Color = SelectedColor,
                    Order = Order,
                    Input = SelectedInput.Input,
                    Type = SelectedType.AggType,
                    ProjectId = settings.LastProjectId.GetValueOrDefault()
                };

                await modelProvider.CreateProjectAggregation(pa);


                // Navigation has its own try, so a failure there is logged after the aggregation
                // is already stored.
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

        
    }
}
