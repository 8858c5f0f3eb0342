/*
 * Collects the fields of a licence request, checks the required ones and opens the platform mail
 * composer with them filled in. The page closes once the composer returns. If the composer throws,
 * the page stays open and shows an alert.
 */
using System;
using System.Collections.Generic;
using Ralvitra.AppResources;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace Ralvitra.ViewModels.License
{
	/// <summary>
	/// Sends a licence request as an e-mail to AppConfiguration.LicenseRequestMail. Name, contact
	/// mail and device serial number are required.
	/// </summary>
	public class RequestLicensePageViewModel : BasePageViewModel, IRequestLicensePageViewModel
	{
		private readonly INavigationService navigationService;
		private readonly IPageDialogService dialogService;
		private string name;
		private string contactMail;
		private string companyName;
		private string deviceSn;
		private string additionalInfo;

		public RequestLicensePageViewModel(INavigationService navigationService, IPageDialogService dialogService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			Title = "Request License";
			SendLicenseRequestCommand = new DelegateCommand(OnSendLicenseRequest);
			// Cancel goes back without checking or sending anything.
			CancelCommand = new DelegateCommand(async () => await navigationService.GoBackAsync());
		}

		public string Name { get => name; set => SetProperty(ref name, value); }
		public string ContactMail { get => contactMail; set => SetProperty(ref contactMail, value); }
		public string CompanyName { get => companyName; set => SetProperty(ref companyName, value); }
		public string DeviceSn { get => deviceSn; set => SetProperty(ref deviceSn, value); }
		public string AdditionalInfo { get => additionalInfo; set => SetProperty(ref additionalInfo, value); }

		public DelegateCommand SendLicenseRequestCommand { get; }
		public DelegateCommand CancelCommand { get; }

		private async void OnSendLicenseRequest()
		{
			// A blank or whitespace-only value counts as missing. CompanyName and AdditionalInfo
			// are optional and appear empty in the mail.
			if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(ContactMail) || string.IsNullOrWhiteSpace(DeviceSn))
			{
				await dialogService.DisplayAlertAsync("Request License", "Please fill in your name, contact mail and the device serial number.", "OK");
				return;
			}
			try
			{
				// For DeviceSn "A123" the subject reads "License request for A123". The body lists
				// one field per line, then a blank line, then the free text.
				await Email.ComposeAsync(new EmailMessage
				{
					Subject = $"License request for {DeviceSn}",
					Body = $"Name: {Name}\nContact mail: {ContactMail}\nCompany: {CompanyName}\nDevice serial number: {DeviceSn}\n\n{AdditionalInfo}",
					To = new List<string> { AppConfiguration.LicenseRequestMail }
				});
				// Reached only after ComposeAsync completes without throwing, so a failure keeps
				// the entered fields on screen.
				await navigationService.GoBackAsync();
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
				// The error is logged first, then the user is told that the request was not sent.
				await dialogService.DisplayAlertAsync("Request License", "The request could not be sent.", "OK");
			}
		}
	}
}
