/*
 * Shows one session as a tab: map pins for its locations, a drop count chart, a compaction donut,
 * E and D averages and the session-level aggregations. It also offers add, edit, delete and reset
 * for those aggregations, and a command that starts creating a new session. OnNavigatedTo stores
 * the session and runs OnPageLoad. An IsActiveChanged handler runs it again each time the tab
 * becomes active, and the loading flag stops overlapping runs. The handler is removed and re-added
 * in OnNavigatedTo so it is attached only once. It is removed in OnNavigatedFrom and Destroy.
 */
using Ralvitra.Model.Compaction;
using Microcharts;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.App;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.NativeFont;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Entry = Microcharts.Entry;

namespace Ralvitra.ViewModels.Sessions
{
	public class SessionInfoPageViewModel : BaseTabbedPageViewModel, ISessionInfoPageViewModel
	{

		private readonly INavigationService navigationService;
		private readonly IModelProvider modelProvider;
		private readonly INativeFont fontService;
		private readonly IPageDialogService dialogService;

		RalvitraSession session;
		double averageE;
		double averageD;
		bool displayCompactionStatistics;
		bool hasDropCount;

		/// <summary>
		/// Locations of the session counted by compaction outcome; reset and recounted on each load
		/// that finds locations.
		/// </summary>
		int compactionPassedLocationCount;
		int compactionFailedLocationCount;
		int compactionNoAppliedLocationCount;

		Chart compactionChart;
		Chart dropCountChart;

		/// <summary>
		/// Busy flag read by CreateSessionCommand's predicate while the create page is being
		/// opened.
		/// </summary>
		bool creatingSession;

		ObservableCollection<Pin> locations;

		//need this so if multiple is active event not being handled multiple times
		bool loading;

		ObservableCollection<Aggregation> aggregations;
		/// <summary>
		/// Busy flag for the reset flow, set before the confirmation dialog and cleared after it
		/// finishes.
		/// </summary>
		bool sesisonAggregationsUpdating;

		public SessionInfoPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider, INativeFont fontService)
		{
			this.navigationService = navigationService;
			this.modelProvider = modelProvider;
			this.fontService = fontService;
			this.dialogService = dialogService;

			this.Locations = new ObservableCollection<Pin>();
			this.Aggregations = new ObservableCollection<Aggregation>();

			//aggregation commands
			this.SessionAddAggregationCommand = new DelegateCommand(this.OnSessionAddAggregationCommand);
			this.SessionAggregationEditCommand = new DelegateCommand<Aggregation>(this.OnSessionAggregationEditCommand);
			this.SessionAggregationDeleteCommand = new DelegateCommand<Aggregation>(this.OnSessionAggregationDeleteCommand);
			// The method checks the flag itself as well, so a second tap while the first reset is
			// still awaiting returns at once.
			this.SessionAggregationResetCommand = new DelegateCommand(this.OnSessionAggregationResetCommand, () => { return !this.SessionAggregationsUpdating; });

			//reload the data whenever the tab becomes active
			this.IsActiveChanged += this.HandleIsActiveTrue;

			// The async lambda awaits the Task so that OnCreateSessionCommand's own try blocks
			// handle its errors.
			this.CreateSessionCommand = new DelegateCommand(
				async () => await this.OnCreateSessionCommand(),
				() => { return !creatingSession; });
		}

		private async void OnSessionAggregationResetCommand()
		{
			if (!this.SessionAggregationsUpdating)
			{
				// Setting the flag before the dialog means taps during the prompt are ignored; it
				// is cleared after a "No" answer, a finished reset or a tracked error.
				this.SessionAggregationsUpdating = true;
				var resetSessionSettings = await this.dialogService.DisplayAlertAsync(
					"Reset Session Statistics",
					"Are you sure you want to reset to the default Statistic values",
					"Yes",
					"No");

				if (resetSessionSettings)
				{
					try
					{
						// The reset loads the app system and settings, then takes the user's
						// default aggregation settings for that app system. It deletes every
						// stored aggregation of this session and creates one per default in the
						// Session group, copying Color, Order, Input and Type. Last, it recomputes
						// the aggregations from the store.
						AppSystem appSystem = await this.modelProvider.GetApllicationInformation();
						AppSettings appsettings = await this.modelProvider.GetApplicationSettings();
						UnitSystem units = appsettings.MeasuringUnits;

						//default settings
						var userAggregationSettingsList = await this.modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
						List<UserAggregationSettings> aggeregationSettingsList = userAggregationSettingsList.ToList();

						//current session settings
						var dbSessionAggregations = await modelProvider.GetSessionAggregations(session.RalvitraSessionId);

						if (dbSessionAggregations.Any())
						{
							foreach (SessionAggregation item in dbSessionAggregations)
							{
								await modelProvider.DeleteSessionAggregation(item.SessionAggregationId);
							}
						}

						//create from the default settings of the session group
						var sessionDefaults = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Session).ToList();
						if (sessionDefaults.Any())
						{
							foreach (UserAggregationSettings item in sessionDefaults)
							{
								var sessionAggregation = new SessionAggregation
								{
									Color = item.Color,
									Order = item.Order,
									Input = item.Input,
									Type = item.Type,
									SessionId = session.RalvitraSessionId
								};
								await modelProvider.CreateSessionAggregation(sessionAggregation);
							}
						}

						var computedAggregations = await AggregationUtils.ComputeAggregationsSessionLevel(session.RalvitraSessionId, modelProvider, units);
						// Sorting by Order means defaults with Order 2 and 1 are shown as 1 then
						// 2.
						Aggregations = new ObservableCollection<Aggregation>(computedAggregations.OrderBy(g => g.Order));
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
				}

				this.SessionAggregationsUpdating = false;
			}
		}

		/// <summary>
		/// A null item is ignored. The store delete runs before the item leaves the visible
		/// collection, so an item whose delete throws stays on screen.
		/// </summary>
		private async void OnSessionAggregationDeleteCommand(Aggregation obj)
		{
			try
			{
				if (obj != null)
				{
					var deleteAggregation = await this.dialogService.DisplayAlertAsync(
						"Delete Session Statistic",
						"Are you sure you want to delete the selected item",
						"Yes",
						"No");

					if (deleteAggregation)
					{
						await modelProvider.DeleteSessionAggregation(obj.DbId);
						Aggregations.Remove(obj);
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		private async void OnSessionAggregationEditCommand(Aggregation obj)
		{
			try
			{
				NavigationParameters p = new NavigationParameters();
				// The edit page receives only the stored id of the aggregation under the
				// "StatisticsId" key.
				p.Add("StatisticsId", obj.DbId);
				await this.navigationService.NavigateAsync("EditSessionAggregationPage", p);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		private async void OnSessionAddAggregationCommand()
		{
			try
			{
				NavigationParameters p = new NavigationParameters();
				// The create page gets the shown session's id as a nullable int under "SessionId".
				p.Add("SessionId", (int?)this.session.RalvitraSessionId);
				await this.navigationService.NavigateAsync("CreateSessionAggregationPage", p);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// called when create session button is tapped
		/// </summary>
		private async Task OnCreateSessionCommand()
		{
			// The project comes from the settings' LastProjectId, or id 0 when none is set. The
			// "parent" value is this class's name. Navigation errors have their own catch so the
			// flag is cleared on every path.
			this.creatingSession = true;
			this.CreateSessionCommand.RaiseCanExecuteChanged();

			try
			{
				var settings = await modelProvider.GetApplicationSettings();
				Model.Project.Project project = await this.modelProvider.GetRalvitraProject(settings.LastProjectId ?? 0);
				NavigationParameters p = new NavigationParameters();
				p.Add("Project", project);
				p.Add("parent", nameof(SessionInfoPageViewModel));
				try
				{
					await this.navigationService.NavigateAsync("CreateSessionPage", p);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
				this.creatingSession = false;
				this.CreateSessionCommand.RaiseCanExecuteChanged();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				this.creatingSession = false;
				this.CreateSessionCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Only activation reloads; the event also fires on deactivation, which is ignored here.
		/// </summary>
		private async void HandleIsActiveTrue(object sender, EventArgs args)
		{
			if (!this.IsActive)
			{
				return;
			}
			await this.OnPageLoad();
		}

		/// <summary>
		/// Leaving the page detaches the reload handler; OnNavigatedTo attaches it again on return.
		/// </summary>
		public override void OnNavigatedFrom(INavigationParameters parameters)
		{
			this.IsActiveChanged -= this.HandleIsActiveTrue;
			base.OnNavigatedFrom(parameters);
		}


		/// <summary>
		/// do not call navigation service go back here because other pages are already bound to this function
		/// </summary>
		public override void Destroy()
		{
			try
			{
				this.IsActiveChanged -= this.HandleIsActiveTrue;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
		#region -- Public properties --
		public RalvitraSession Session
		{
			get { return this.session; }
			set { SetProperty(ref this.session, value); }
		}

		public double AverageE
		{
			get
			{
				return averageE;
			}
			set
			{
				SetProperty(ref this.averageE, value);
			}
		}
		public double AverageD
		{
			get
			{
				return averageD;
			}
			set
			{
				SetProperty(ref this.averageD, value);
			}
		}

		public bool DisplayCompactionStatistics
		{
			get { return this.displayCompactionStatistics; }
			set { SetProperty(ref this.displayCompactionStatistics, value); }
		}

		public Chart CompactionChart
		{
			get { return this.compactionChart; }
			set { SetProperty(ref this.compactionChart, value); }
		}

		public Chart DropCountChart
		{
			get { return this.dropCountChart; }
			set { SetProperty(ref this.dropCountChart, value); }
		}

		public ObservableCollection<Pin> Locations
		{
			get { return this.locations; }
			set
			{
				SetProperty(ref this.locations, value);
			}
		}

		public DelegateCommand CreateSessionCommand { get; }

		public bool HasDropCount
		{
			get => this.hasDropCount;
			set => SetProperty(ref this.hasDropCount, value);
		}
		#endregion

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			// The session is stored before the load so OnPageLoad sees it; if the key is absent,
			// the previously shown session stays.
			if (parameters.ContainsKey("Session"))
			{
				this.Session = parameters["Session"] as RalvitraSession;
			}
			base.OnNavigatedTo(parameters);
			// Removing first keeps a single subscription when OnNavigatedTo runs repeatedly;
			// removing a handler that is not attached does nothing.
			this.IsActiveChanged -= this.HandleIsActiveTrue;
			this.IsActiveChanged += this.HandleIsActiveTrue;
			await this.OnPageLoad();
		}

		/// <summary>
		/// A call made while a load is running returns at once without queueing another load. With
		/// no session, only the flag is set and cleared.
		/// </summary>
		async Task OnPageLoad()
		{
			if (!this.loading)
			{
				this.loading = true;
				try
				{
					if (this.Session != null)
					{
						bool projectHasCompaction = false;
						int locCount = 0;

						var settings = await modelProvider.GetApplicationSettings();
						var units = settings.MeasuringUnits;

						List<double> allE = new List<double>();
						List<double> allD = new List<double>();

						// When this returns null, the pins end empty, both averages become 0 and
						// compaction statistics are hidden.
						var locs = await this.modelProvider.GetRalvitraLocations(this.Session.RalvitraSessionId);

						List<Entry> averageEntries = new List<Entry>();

						List<Pin> pins = new List<Pin>();

						if (locs != null)
						{
							// The compaction counters are reset and count each location below by
							// the states of its compactions.
							this.compactionNoAppliedLocationCount = 0;
							this.compactionPassedLocationCount = 0;
							this.compactionFailedLocationCount = 0;

							foreach (var loc in locs)
							{
								// Drops and compactions are fetched one location after another,
								// giving two store calls per location.
								var drops = await modelProvider.GetRalvitraDrops(loc.RalvitraLocationId);

								// One chart point per location, whose value and label are that
								// location's drop count; the value label is a single space.
								averageEntries.Add(new Microcharts.Entry(drops.Count())
								{
									Color = SKColor.Parse("#2196F3"),
									TextColor = SKColor.Parse("#2196F3"),
									Label = string.Format("{0}", drops.Count()),
									ValueLabel = $" "
								});

								pins.Add(new Pin
								{
									Type = PinType.Place,
									Position = new Position(loc.Latitude, loc.Longitude),
									Label = !string.IsNullOrEmpty(loc.Name) ? loc.Name : "N/A"
								});

								// A location with a failed compaction fails, one with a passed
								// compaction passes, and one with neither has none applied.
								var states = (await modelProvider.GetCompactions(loc.RalvitraLocationId)).Select(c => c.State).ToList();
								// Example: states [Passed, Failed] count as failed, [Passed] as
								// passed, and an empty list as not applied.
								if (states.Contains(CompactionState.Failed)) this.compactionFailedLocationCount++;
								else if (states.Contains(CompactionState.Passed)) this.compactionPassedLocationCount++;
								else this.compactionNoAppliedLocationCount++;

								locCount++;
							}

							// When every location is not applied, the compaction section and donut
							// stay hidden.
							if (this.compactionFailedLocationCount != 0 || this.compactionPassedLocationCount != 0)
							{
								projectHasCompaction = true;
							}

							// Averages of zero or below are left out, so E values 4, 0 and 6 give
							// an average of 5.
							allE = locs.Where(t => t.AverageE > 0).Select(g => g.AverageE).ToList();
							allD = locs.Where(t => t.AverageD > 0).Select(g => g.AverageD).ToList();
						}

						this.Locations = new ObservableCollection<Pin>(pins);
						//Average sumated E / D for all locations
						this.AverageD = allD.Any() ? allD.Average() : 0;
						this.AverageE = allE.Any() ? allE.Average() : 0;
						this.DisplayCompactionStatistics = projectHasCompaction;
						// Writes the count of iterated locations back onto the shown session
						// object.
						this.Session.LocationCount = locCount;

						// The Small label size is used for points and labels. The font service
						// converts it and supplies an 8-point margin; without the service the
						// margin stays 16.
						float titleValueSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, typeof(Label)));
						var valueSize = 16f;
						if (this.fontService != null)
						{
							titleValueSize = this.fontService.GetNativeSize(titleValueSize);
							valueSize = this.fontService.GetNativeSize(8f);
						}

						// The chart is built only when some location has at least one drop. It
						// keeps the first ten locations in the order the store returned them.
						// MaxValue is the top count plus 10, so a top of 7 gives 17.
						this.HasDropCount = averageEntries.Any() && averageEntries.Any(y => y.Value >= 1);
						if (this.HasDropCount)
						{
							averageEntries = averageEntries.Take(10).ToList();
							this.DropCountChart = new PointChart
							{
								Entries = averageEntries,
								BackgroundColor = SKColor.Parse("#FAFAFA"),
								MaxValue = (int)averageEntries.Max(t => t.Value) + 10,
								PointMode = PointMode.Circle,
								ValueLabelOrientation = Orientation.Vertical,
								PointSize = titleValueSize,
								LabelTextSize = titleValueSize,
								Margin = valueSize,
								LabelOrientation = Orientation.Vertical
							};
						}

						// Three slices for passing, failing and not applied locations, each
						// labelled with its count.
						if (this.DisplayCompactionStatistics)
						{
							var pieEntries = new List<Entry>()
							{
								new Entry(this.compactionPassedLocationCount)
								{
									Label = "Passing",
									Color = SKColor.Parse("#81C784"),
									ValueLabel = $"{this.compactionPassedLocationCount}"
								},
								new Entry(this.compactionFailedLocationCount)
								{
									Label = "Failing",
									Color = SKColor.Parse("#FF8A65"),
									ValueLabel = $"{this.compactionFailedLocationCount}"
								},
								new Entry(this.compactionNoAppliedLocationCount)
								{
									Label = "Not Applied",
									Color = SKColor.Parse("#E0E0E0"),
									ValueLabel = $"{this.compactionNoAppliedLocationCount}"
								}
							};

							this.CompactionChart = new DonutChart()
							{
								Entries = pieEntries,
								BackgroundColor = SKColor.Parse("#FAFAFA"),
								LabelTextSize = titleValueSize,
								HoleRadius = 0.6f
							};
						}

						// Aggregations are recomputed from the store on every load, so changes
						// made on the aggregation pages show up after the next reload.
						var aggregetions = await AggregationUtils.ComputeAggregationsSessionLevel(this.Session.RalvitraSessionId, modelProvider, units);
						this.Aggregations = new ObservableCollection<Aggregation>(aggregetions.OrderBy(g => g.Order));
					}
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
				// The catch takes every exception, so this line always runs and a failed load
				// never blocks later ones.
				this.loading = false;
			}
		}

		public DelegateCommand SessionAddAggregationCommand { get; }
		public DelegateCommand<Aggregation> SessionAggregationEditCommand { get; }
		public DelegateCommand<Aggregation> SessionAggregationDeleteCommand { get; }

		public DelegateCommand SessionAggregationResetCommand { get; }

		public ObservableCollection<Aggregation> Aggregations
		{
			get => this.aggregations;
			set => SetProperty(ref this.aggregations, value);
		}

		/// <summary>
		/// Bound flag for the reset flow; changing it does not call RaiseCanExecuteChanged on the
		/// reset command.
		/// </summary>
		public bool SessionAggregationsUpdating
		{
			get => this.sesisonAggregationsUpdating;
			set => SetProperty(ref this.sesisonAggregationsUpdating, value);
		}
	}
}
