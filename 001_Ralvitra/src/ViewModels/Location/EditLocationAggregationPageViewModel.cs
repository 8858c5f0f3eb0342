/*
 * Edits one stored location aggregation whose id arrives as the "StatisticsId" navigation
 * parameter. On the first navigation to the page, the record is loaded through IModelProvider. The
 * input list, each input's allowed types and the color palette are then filled, and the selections
 * are set to match the record. Choosing an input replaces the type list. Picking a color opens a
 * separate page, and the choice comes back through a ColorChangedEvent subscription that is kept
 * while that page is shown. Saving re-reads the record, copies the selections onto it, stores it
 * and goes back; deleting asks for confirmation first.
 */
using Ralvitra.AppResources;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.Location;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralvitra.ViewModels.Location
{
    public class EditLocationAggregationPageViewModel : BasePageViewModel, IEditLocationAggregationPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator ea;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Tracks the ColorChangedEvent subscription, so OnNavigatedTo subscribes at most once and
        /// OnNavigatedFrom only unsubscribes a subscription that exists.
        /// </summary>
        private bool eventAttached = false;
        /// <summary>
        /// Set just before opening the color picker so that the next OnNavigatedFrom keeps the
        /// subscription; that same call clears the flag again.
        /// </summary>
        private bool colorEngaged = false;
        /// <summary>
        /// Makes the load in OnNavigatedTo run once, so coming back from the color picker does not
        /// reload the record and overwrite the color just picked. It is set even when no
        /// StatisticsId is passed.
        /// </summary>
        private bool init = false;
        /// <summary>
        /// Id of the record being edited; it stays 0 when no StatisticsId is given, and then delete
        /// does nothing.
        /// </summary>
        private int dbId = 0;
        private ObservableCollection<Model.Settings.AggregationInput> _availableInputs;

        public ObservableCollection<Model.Settings.AggregationInput> AvailableInputs
        {
            get { return _availableInputs; }
            set { SetProperty(ref _availableInputs, value); }
        }

        private Model.Settings.AggregationInput _selectedInput;
        public Model.Settings.AggregationInput SelectedInput
        {
            get { return _selectedInput; }
            set
            {
                SetProperty(ref _selectedInput, value);
                // Type lists are keyed by the input's Label. A null input, or a label with no
                // entry, leaves the previous type list and selection in place.
                if (_selectedInput != null && availableOptions.TryGetValue(_selectedInput.Label, out var outList))
                {
                    AggregationTypes = new ObservableCollection<AggregationInputType>(outList);
                    // First throws InvalidOperationException if the option list for this label is
                    // empty.
                    SelectedType = AggregationTypes.First();
                }
            }
        }

        private ObservableCollection<string> _colors;
        public ObservableCollection<string> Colors
        {
            get { return _colors; }
            set { SetProperty(ref _colors, value); }
        }

        private string _selectedColor;
        public string SelectedColor
        {
            get { return _selectedColor; }
            set { SetProperty(ref _selectedColor, value); }
        }

        private ObservableCollection<AggregationInputType> _aggregationTypes;
        public ObservableCollection<AggregationInputType> AggregationTypes
        {
            get { return _aggregationTypes; }
            set { SetProperty(ref _aggregationTypes, value); }
        }

        private int _order;
        public int Order
        {
            get { return _order; }
            set { SetProperty(ref _order, value); }
        }


        public DelegateCommand CreateAggregationCommand { get; }
        private AggregationInputType _selectedType;
        public AggregationInputType SelectedType
        {
            get { return _selectedType; }
            set { SetProperty(ref _selectedType, value); }
        }
        

        public DelegateCommand PickColorCommand { get; }
        public DelegateCommand SaveAggregationCommand { get; }
        public DelegateCommand DeleteAggregationCommand { get; }
        /// <summary>
        /// Maps each input's Label to its allowed aggregation types and is filled once during
        /// loading. A duplicate label makes Add throw, which ends the load in the catch block.
        /// </summary>
        private Dictionary<string, List<AggregationInputType>> availableOptions;
        public EditLocationAggregationPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator ea) 
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.ea = ea;
            AvailableInputs = new ObservableCollection<Model.Settings.AggregationInput>();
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
                var res = await dialogService.DisplayAlertAsync("Delete Project Statistic",
                    "Are you sure you want to delete the selected item", "Yes", "No");
                // Answering "No", or having no loaded record id, leaves the record and the page as
                // they are.
                if (res && dbId != 0)
                {
                    await modelProvider.DeleteLocationAggregation(dbId);
                    await navigationService.GoBackAsync();

                }
            }
            catch (System.Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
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
                // Re-reads the stored record, so only Input, Type, Order and Color are overwritten
                // and any other stored fields keep their values.
                var op = await modelProvider.GetLocationAggregation(dbId);
                op.Input = SelectedInput.Input;
                op.Type = SelectedType.AggType;
                op.Order = Order;
                op.Color = SelectedColor;
                await modelProvider.SaveLocationAggregation(op);
                // Handled on its own, so a failure to go back is logged only after the save has
                // already completed.
                try
                {
                    await navigationService.GoBackAsync();
                }
                catch (System.Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
            }
            catch (System.Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        private async void OnPickColorCommand()
        {
            try
            {
                // Must be set before navigating, because navigating away fires OnNavigatedFrom on
                // this page.
                colorEngaged = true;
                await navigationService.NavigateAsync("ColorPickerPage");
            }
            catch (System.Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

        }


        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // When leaving for the color picker, the subscription stays so that the picked color
            // reaches OnColorChangedEvent; any other departure drops it.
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
                eventAttached = !eventAttached;
                ea.GetEvent<ColorChangedEvent>().Subscribe(OnColorChangedEvent);
            }
            try
            {
                if (!init)
                {
                    init = true;
                    // Without this parameter nothing is loaded, and the lists stay empty for the
                    // life of the page.
                    if (parameters.TryGetValue("StatisticsId", out int val))
                    {
                        dbId = val;
                        var op = await modelProvider.GetLocationAggregation(dbId);
                        var ai = await AggregationUtils.GetLocationInputTypes();
                        AvailableInputs = new ObservableCollection<Model.Settings.AggregationInput>(ai);
                        foreach (var input in AvailableInputs)
                        {
                            // Types are fetched one input at a time, awaiting each fetch before
                            // the next, and are stored under the input's Label for the
                            // SelectedInput setter.
                            var l = await AggregationUtils.GetLocationInputTypes(input.Input);
                            availableOptions.Add(input.Label, l);
                        }
                        var cs = AppColors.ColorPalette;
                        Colors = new ObservableCollection<string> (cs);

                        // The SelectedInput setter replaces AggregationTypes with that input's
                        // list, so this must run before the next line searches that list. For
                        // example, if the stored record's input has three types, the next line
                        // picks among those three. A First with no match throws, and the fields
                        // after it are then left unset.
                        SelectedInput = AvailableInputs.First(g => g.Input == op.Input);
                        SelectedType = AggregationTypes.First(k => k.AggType == op.Type);
                        Order = op.Order;
                        // The stored color must be one of the palette entries, or First throws
                        // here and the catch only logs the error.
                        SelectedColor = Colors.First(g => g == op.Color);
                    }
                }
               
            }
            catch (System.Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            
        }

        /// <summary>
        /// Null arguments are ignored; otherwise the color from the event replaces the current
        /// selection.
        /// </summary>
        private void OnColorChangedEvent(ColorChangedEventArgs obj)
        {
            if (obj != null)
            {
                SelectedColor = obj.Color;
            }
        }
    }
}
