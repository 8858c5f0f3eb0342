/*
 * Shows the licences stored for the paired devices and lets the user sync them or open the request
 * page. Opening the page only reads what is stored. The refresh command first syncs through
 * AccountUtils.UpdateLicense and then reloads the same stored list, and the ReloadingLicenses flag
 * disables the command while that runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.License
{
	/// <summary>
	/// Lists the licences of the paired devices. Refresh asks the licence service first and then
	/// lists what is stored, so a refused sync keeps the stored licences.
	/// </summary>
	public class LicensesListPageViewModel : BasePageViewModel, ILicensesListPageViewModel
	{
		private readonly INavigationService navigationService;
		private readonly IPageDialogService dialogService;
		private readonly IModelProvider modelProvider;
		private readonly IOdataModelProvider odataProvider;
		private ObservableCollection<Model.User.License> licenses;
		private bool reloadingLicenses;
		private bool hasData;

		public LicensesListPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider, IOdataModelProvider odataProvider)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.modelProvider = modelProvider;
			this.odataProvider = odataProvider;
			Title = "Licenses";
			// Refresh can run only while ReloadingLicenses is false. OnRefreshLicenses raises
			// CanExecuteChanged each time it flips the flag, so the bound button follows.
			RefreshLicensesCommand = new DelegateCommand(OnRefreshLicenses, () => !ReloadingLicenses);
			RequestLicenseCommand = new DelegateCommand(async () => await navigationService.NavigateAsync("RequestLicensePage"));
		}

		public ObservableCollection<Model.User.License> Licenses
		{
			get => licenses;
			set => SetProperty(ref licenses, value);
		}

		public bool ReloadingLicenses
		{
			get => reloadingLicenses;
			set => SetProperty(ref reloadingLicenses, value);
		}

		public bool HasData
		{
			get => hasData;
			set => SetProperty(ref hasData, value);
		}

		public DelegateCommand RefreshLicensesCommand { get; }

		public DelegateCommand RequestLicenseCommand { get; }

		private async void OnRefreshLicenses()
		{
			ReloadingLicenses = true;
			RefreshLicensesCommand.RaiseCanExecuteChanged();
			try
			{
				// A false result means the sync did not go through, and the user sees an alert. An
				// exception is only logged, with no alert. In both cases the list is reloaded
				// below.
				if (!await AccountUtils.UpdateLicense(modelProvider, odataProvider))
				{
					await dialogService.DisplayAlertAsync("Licenses", "The license information could not be updated.", "OK");
				}
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
			await LoadLicenses();
			ReloadingLicenses = false;
			RefreshLicensesCommand.RaiseCanExecuteChanged();
		}

		private async Task LoadLicenses()
		{
			var list = await AccountUtils.GetPairedDevicesLicenses(modelProvider);
			Licenses = new ObservableCollection<Model.User.License>(list);
			// HasData is false for an empty list, so the page can show its empty state instead of
			// the list.
			HasData = list.Any();
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			// Navigating to the page does not sync; it only shows the stored licences.
			await LoadLicenses();
		}
	}
}
