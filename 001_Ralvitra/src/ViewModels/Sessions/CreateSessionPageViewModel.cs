/*
 * Prepares a new session with a name not already used in the current project. On command it stores
 * the session, copies every session-group aggregation from the user's aggregation settings onto
 * it, then asks for location permission before opening the tabbed session view. OnNavigatedTo
 * records which page opened this one and proposes the name; CreateSessionTapped uses that parent
 * value to choose how far back to navigate. CreatingSession doubles as the command's can-execute
 * state, blocking a second tap while the stores run.
 */
using System;
using System.Linq;
using Ralvitra.Model.Settings;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using Ralvitra.AppResources;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Ralvitra.ViewModels.Sessions
{
    /// <inheritdoc cref="BasePageViewModel" />
    /// <inheritdoc cref="ICreateSessionPageViewModel" />
    public class CreateSessionPageViewModel : BasePageViewModel, ICreateSessionPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;

        private bool creatingSession;
        /// <summary>
        /// Name of the opening view model, taken from the parent parameter; an empty or null value
        /// falls to the default one-level navigation path.
        /// </summary>
        private string parent = "";
        private List<string> notAllowedSessionNames;

        public CreateSessionPageViewModel(
            INavigationService navigationService,
            IModelProvider modelProvider, 
            IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Command to create the session
            CreateNewSessionCommand = new DelegateCommand(CreateSessionTapped, () => !CreatingSession);

            // New session to be modified in view
            CreatedSession = new RalvitraSession();
            notAllowedSessionNames = new List<string>();
        }
        
        /// <summary>
        /// Tap to create the session and push it to the database with parameters
        /// </summary>
        private async void CreateSessionTapped()
        {
            // The command's can-execute reads CreatingSession, but DelegateCommand only re-queries
            // it when RaiseCanExecuteChanged is called, so both steps are needed to disable the
            // button.
            CreatingSession = true;
            CreateNewSessionCommand.RaiseCanExecuteChanged();

            try
            {
                CreatedSession.ProjectId = 1;
                // The session must be stored first so RalvitraSessionId is set before the statistics
                // reference it.
                await modelProvider.CreateRalvitraSession(CreatedSession);
            
                var appSettings = await modelProvider.GetAppSystem();

                // Assign new session some aggregations
                var userAggregations = await modelProvider.GetUserAggregationSettingsList(appSettings.AppSystemId);
                // Only settings whose Group is Session are copied. Each becomes a
                // SessionAggregation with the same color, order, input and type, stored one at a
                // time against the new session's id.
                var sessionAggregations = userAggregations.ToList().
                    Where(g => g.Group == AggregationGroup.Session).ToList();
                
                if (sessionAggregations.Any())
                {
                    foreach (var userAggregationSettings in sessionAggregations)
                    {
                        var aggregation = new SessionAggregation
                        {
                            Color = userAggregationSettings.Color,
                            Order = userAggregationSettings.Order,
                            Input = userAggregationSettings.Input,
                            Type = userAggregationSettings.Type,
                            SessionId = CreatedSession.RalvitraSessionId
                        };

                        await modelProvider.CreateSessionAggregation(aggregation);
                    }
                }

                // The busy state is cleared once storing is done and before the permission step,
                // so the command is usable again even if permission is then refused.
                CreatingSession = false;
                CreateNewSessionCommand.RaiseCanExecuteChanged();

                try
                {
                    // If location is not already granted, the user is asked, and the Location
                    // entry of the returned dictionary replaces the status.
                    var requestStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (requestStatus != PermissionStatus.Granted)
                    {
                        var requestResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        requestStatus = requestResults[Permission.Location];
                    }

                    if (requestStatus == PermissionStatus.Granted)
                    {
                        try
                        {
                            var navParams = new NavigationParameters();
                            // The stored session, now carrying its id, is handed to the tabbed
                            // page under the key Session.
                            navParams.Add("Session", CreatedSession);
                        
                            // When opened from the session info page, navigation climbs two levels
                            // before pushing the tabbed page with its two tabs; from the list or
                            // any other parent it climbs one.
                            if (parent == "SessionsListPageViewModel")
                            {
                                await navigationService.NavigateAsync(
                                    "../RalvitraTabbedPage?createTab=SessionInfoPage&createTab=LocationListPage", navParams);
                            }
                            else if (parent == "SessionInfoPageViewModel")
                            {
                                await navigationService.NavigateAsync(
                                    "../../RalvitraTabbedPage?createTab=SessionInfoPage&createTab=LocationListPage", navParams);
                            }
                            else
                            {
                                await navigationService.NavigateAsync(
                                    "../RalvitraTabbedPage?createTab=SessionInfoPage&createTab=LocationListPage", navParams);
                            }
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    else if (requestStatus != PermissionStatus.Unknown)
                    {
                        // A refusal shows this alert, while an Unknown status shows nothing. In
                        // both cases the session and its aggregations are already stored and the
                        // page stays open.
                        await dialogService.DisplayAlertAsync("Location Denied",
                            "Session Page requires location permissions.", "OK");
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
            catch (Exception e)
            {
                // Only failures while storing reach this catch, which also re-enables the command;
                // later failures are handled by the inner catches.
                Crashes.TrackError(e);
                CreatingSession = false;
                CreateNewSessionCommand.RaiseCanExecuteChanged();
            }
        }
        
        /// <inheritdoc cref="BasePageViewModel" />
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // A parent value that is not a string becomes null through the as cast.
            if (parameters.ContainsKey("parent"))
            {
                parent = parameters["parent"] as string;
            }
            
            // appSettings may be null; the name fallback further down covers that case.
            var appSettings = await modelProvider.GetApplicationSettings();
            
            // Determine what the name of the session may be
            var projectId = (appSettings?.LastProjectId).GetValueOrDefault();
            CreatedSession.ProjectId = 1;

            // Existing names come from the sessions of LastProjectId, or of project 0 when there
            // are no settings.
            var sessions = ( await modelProvider.GetRalvitraSessions(projectId)).ToList();
            NotAllowedSessionNames = sessions.Select(r => r.Name).ToList();
            if (appSettings != null)
            {
                // The template is formatted with index 1, 2, 3 and so on until the result matches
                // no existing name. For example, with a template of "Session {0}" and "Session 1"
                // and "Session 2" taken, the name becomes "Session 3". The match is exact and
                // case-sensitive.
                var index = 1;
                var template = string.Format(appSettings.SessionNameTemplate, index);
                while (NotAllowedSessionNames.Contains(template))
                {
                    index++;
                    template = string.Format(appSettings.SessionNameTemplate, index);
                }
                
                CreatedSession.Name = template;
            }
            else
            {
                // Without settings, a taken "Session" yields "Session " followed by the number of
                // existing sessions plus one; for example, three sessions give "Session 4".
                if (NotAllowedSessionNames.Contains("Session"))
                {
                    CreatedSession.Name = "Session " + (NotAllowedSessionNames.Count +1);
                }
                else
                {
                    CreatedSession.Name = "Session";
                }
            }
            
        }

        public bool CreatingSession
        {
            get => creatingSession;
            set => SetProperty(ref creatingSession, value);
        }

        public int ProjectId { get; set; }

        public RalvitraSession CreatedSession { get; set; }

        public DelegateCommand CreateNewSessionCommand { get; }

        public List<string> NotAllowedSessionNames
        {
            get => notAllowedSessionNames;
            set => SetProperty(ref notAllowedSessionNames, value);
        }
    }
}
