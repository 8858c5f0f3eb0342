/*
 * Lets the user edit or delete one stored project aggregation, identified by the "StatisticsId"
 * navigation parameter. On first arrival OnNavigatedTo loads that record, the list of inputs and,
 * for each input label, the aggregation types allowed for it. It then selects the stored input,
 * type, order and color. Choosing an input swaps the type list through the SelectedInput setter.
 * Colors come back from ColorPickerPage through ColorChangedEvent, whose subscription is kept
 * while that picker is open. Save writes the selections onto a freshly loaded copy of the record
 * and goes back, and delete asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralvitra.AppResources;
using Ralvitra.Events;
using Ralvitra.Events.Args;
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

namespace Ralvitra.ViewModels.Project
{
	public class EditProjectAggregationPageViewModel : BasePageViewModel, IEditProjectAggregationPageViewModel
	{
		private readonly IModelProvider modelProvider;
		private readonly INavigationService navigationService;
		private readonly IEventAggregator ea;
		private readonly IPageDialogService dialogService;
		/// <summary>
		/// True once ColorChangedEvent is subscribed, so later arrivals on the page do not add a
		/// second subscription.
		/// </summary>
		private bool eventAttached;
		/// <summary>
		/// Set just before opening the color picker so that the next OnNavigatedFrom keeps the
		/// color subscription alive; that call then clears it again.
		/// </summary>
		private bool colorEngaged;
		/// <summary>
		/// Makes the load in OnNavigatedTo run only once, so coming back from the color picker does
		/// not overwrite the user's unsaved choices.
		/// </summary>
		private bool init;
		private int dbId;
		private ObservableCollection<AggregationInput> availableInputs;
		private AggregationInput selectedInput;
		private ObservableCollection<string> colors;
		private string selectedColor;
		private ObservableCollection<AggregationInputType> aggregationTypes;
		private int order;
		private AggregationInputType selectedType;
		/// <summary>
		/// Aggregation types allowed for each input, keyed by the input's Label; filled during
		/// loading and read by the SelectedInput setter.
		/// </summary>
		private Dictionary<string, List<AggregationInputType>> availableOptions;

		public EditProjectAggregationPageViewModel(INavigationService navigationService,
			IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator ea)
		{
			this.navigationService = navigationService;
			this.modelProvider = modelProvider;
			this.dialogService = dialogService;
			this.ea = ea;

			this.AvailableInputs = new ObservableCollection<AggregationInput>();
			this.AggregationTypes = new ObservableCollection<AggregationInputType>();
			this.availableOptions = new Dictionary<string, List<AggregationInputType>>();


			Colors = new ObservableCollection<string>();

			PickColorCommand = new DelegateCommand(OnPickColorCommand);
			SaveAggregationCommand = new DelegateCommand(OnSaveAggregationCommand);
			DeleteAggregationCommand = new DelegateCommand(OnDeleteAggregationCommand);
		}

		private async void OnDeleteAggregationCommand()
		{
			try
			{
				if (await dialogService.DisplayAlertAsync("Delete Project Statistic",
					"Are you sure you want to delete the selected item", "Yes", "No"))
				{
					// dbId stays 0 when no "StatisticsId" was read, and in that case nothing is
					// deleted and the page stays open.
					if (dbId != 0)
					{
						await modelProvider.DeleteProjectAggregation(dbId);
						await navigationService.GoBackAsync();
					}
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
				if (SelectedInput is null)
				{
					await dialogService.DisplayAlertAsync("Value Not Set", " Input not selected", "Ok");
					return;
				}

				if (SelectedType is null)
				{
					await dialogService.DisplayAlertAsync("Value Not Set", " Type not selected", "Ok");
					return;
				}

				// Loads the stored record again and overwrites only the four edited fields, so its
				// other fields keep their loaded values.
				var pe = await modelProvider.GetProjectAggregation(dbId);
				pe.Input = SelectedInput.Input;
				pe.Type = SelectedType.AggType;
				pe.Order = Order;
				pe.Color = SelectedColor;
				await modelProvider.SaveProjectAggregation(pe);
				// A navigation failure is logged on its own here, after the save has already
				// completed.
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
					ea.GetEvent<ColorChangedEvent>().Unsubscribe(OnColorChangedEvent);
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
					if (parameters.TryGetValue("StatisticsId", out dbId))
					{
						var option = await modelProvider.GetProjectAggregation(dbId);

						var availableInputs = await AggregationUtils.GetProjectInputTypes();
						this.AvailableInputs = new ObservableCollection<AggregationInput>(availableInputs);

						// Must finish before SelectedInput is set below, because that setter looks
						// up its type list here; two inputs with the same Label make Add throw,
						// which ends loading in the catch.
						foreach (var ai in this.AvailableInputs)
						{
							var types = await AggregationUtils.GetProjectInputTypes(ai.Input);
							this.availableOptions.Add(ai.Label, types);
						}

						var colors = AppColors.ColorPalette;
						Colors = new ObservableCollection<string>(colors);
						// First throws when no entry matches the stored value; the catch then logs
						// it and the fields after it stay unset.
						SelectedInput =
							AvailableInputs.First(g => g.Input == option.Input);
						// Set after SelectedInput, whose setter has just chosen the first type of
						// that input's list; this replaces it with the stored type, looked up in
						// that new list.
						SelectedType =
							AggregationTypes.First(k => k.AggType == option.Type);
						Order = option.Order;
						SelectedColor = Colors.First(g => g == option.Color);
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
			if (obj is null)
				return;

			SelectedColor = obj.Color;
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
				// An input whose Label has no entry leaves the previous type list and selection as
				// they were; an empty list makes First throw.
				if (selectedInput != null && this.availableOptions.TryGetValue(selectedInput.Label, out var types))
				{
					AggregationTypes = new ObservableCollection<AggregationInputType>(types);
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
