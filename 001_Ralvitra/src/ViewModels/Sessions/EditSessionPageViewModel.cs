/*
 * Edits one session: it saves or deletes the session received on navigation through the model
 * provider and then goes back. OnNavigatedTo stores the "Session" parameter, titles the page with
 * its name and collects the names of the other sessions in the project named by the settings'
 * LastProjectId. Save and delete each raise a busy flag before awaiting and clear it on success or
 * failure. Each flag change is pushed to its command so the button stays disabled while its
 * operation runs.
 */
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Ralvitra.ViewModels.Sessions
{
	public class EditSessionPageViewModel : BasePageViewModel, IEditSessionPageViewModel
	{
		private readonly INavigationService navigationService;
		private readonly IModelProvider modelProvider;
		private readonly IPageDialogService dialogService;

		/// <summary>
		/// Names of the other sessions of the current project, rebuilt on every navigation to this
		/// page.
		/// </summary>
		List<string> notAllowedSessionNames;
		bool changingSession;
		bool deletingSession;
		RalvitraSession session;

		public EditSessionPageViewModel(
			INavigationService navigationService,
			IPageDialogService dialogService,
			IModelProvider modelProvider
			)
		{
			this.navigationService = navigationService;
			this.modelProvider = modelProvider;
			this.dialogService = dialogService;

			// Prism reevaluates this predicate only when RaiseCanExecuteChanged is called, so
			// every change of the busy flag below is followed by that call.
			this.SaveSessionCommand = new DelegateCommand(
				this.SaveSessionTapped,
				() => { return !this.ChangingSession; });

			this.DeleteSessionCommand = new DelegateCommand(
				this.DeleteSessionTapped,
				() => { return !this.DeletingSesion; });

			notAllowedSessionNames = new List<string>();
		}

		async void DeleteSessionTapped()
		{
			// Only a "Yes" answer deletes; "No" returns false and leaves everything unchanged.
			var deleteLocation = await this.dialogService.DisplayAlertAsync(
				"Delete Session",
				"Are you sure you want to delete " + session.Name,
				"Yes",
				"No");

			if (deleteLocation)
			{
				this.DeletingSesion = true;
				this.DeleteSessionCommand.RaiseCanExecuteChanged();
				try
				{
					await modelProvider.DeleteRalvitraSession(session.RalvitraSessionId);
                    // A failed navigation back is swallowed here, so a delete that already
                    // succeeded is not tracked as an error and the flag is still cleared.
                    try
                    {
					    await this.navigationService.GoBackAsync();
                    }
                    catch { }
					this.DeletingSesion = false;
					this.DeleteSessionCommand.RaiseCanExecuteChanged();

				}
				catch (Exception ex)
				{
					// A failed delete is reported to App Center, the page stays open and the
					// command is enabled again for another try.
					Crashes.TrackError(ex);
					this.DeletingSesion = false;
					this.DeleteSessionCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private async void SaveSessionTapped()
		{
			this.ChangingSession = true;
			this.SaveSessionCommand.RaiseCanExecuteChanged();
			try
			{
				// The same sequence as delete: the store call, then a navigation back whose
				// failure is ignored, then the flag is cleared on either path.
				await modelProvider.SaveRalvitraSession(session);
                try
                {
				    await this.navigationService.GoBackAsync();
                }
                catch { }
				this.ChangingSession = false;
				this.SaveSessionCommand.RaiseCanExecuteChanged();

			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				this.ChangingSession = false;
				this.SaveSessionCommand.RaiseCanExecuteChanged();
			}
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			if (parameters.ContainsKey("Session"))
			{
				// A value that is not a RalvitraSession becomes null through "as", and the title
				// is then left as it was.
				this.Session = parameters["Session"] as RalvitraSession;
				if(this.Session != null)
				{
					this.Title = "Edit " + this.Session.Name;
				}
			}
			//according to last project id set on app settings table
			int projectId = (await modelProvider.GetApplicationSettings()).LastProjectId?? 0;
			// Example: the project holds sessions A (id 1) and B (id 2) and B is being edited, so
			// the list ends as ["A"]; with no session, the null id differs from every id and all
			// names are kept.
			var sessions = (await modelProvider.GetRalvitraSessions(projectId)).ToList();
			this.NotAllowedSessionNames = sessions.Select(r => r.Name).ToList();

			//remove the name of the current session from the not allowed list
			this.NotAllowedSessionNames = sessions.Where(
				(RalvitraSession s) => { return s.RalvitraSessionId != this.Session?.RalvitraSessionId; })
				.Select(r => r.Name).ToList();
		}

		public bool DeletingSesion
		{
			get
			{
				return deletingSession;
			}
			set
			{
				this.SetProperty(ref this.deletingSession, value);
			}
		}

		public bool ChangingSession
		{
			get
			{
				return changingSession;
			}
			set
			{
				this.SetProperty(ref changingSession, value);
			}
		}

		public RalvitraSession Session
		{
			get
			{
				return session;
			}
			set
			{
				this.SetProperty(ref session, value);
			}
		}

		public DelegateCommand SaveSessionCommand { get; set; }

		public DelegateCommand DeleteSessionCommand { get; set; }

		public List<string> NotAllowedSessionNames
		{
			get { return notAllowedSessionNames; }
			set { this.SetProperty(ref notAllowedSessionNames, value); }
		}
	} 
}
