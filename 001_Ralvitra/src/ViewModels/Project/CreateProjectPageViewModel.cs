/*
 * Creates a project under a default name no existing project uses, makes it the LastProjectId in
 * the application settings, and gives it one aggregation for each user aggregation setting in the
 * Project group. After publishing ProjectSwitchedEvent it asks for location permission and, only
 * when it is granted, moves to the tabbed project page through a relative path chosen by the
 * "parent" navigation parameter. CreatingPRoject, followed each time by RaiseCanExecuteChanged,
 * keeps the create command disabled while this runs.
 */
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.ViewModels.Project
{
    public class CreateProjectPageViewModel : BasePageViewModel, ICreateProjectPageViewModel
    {
        /// <summary>
        /// Busy flag read by the create command's CanExecute; each change is followed by
        /// RaiseCanExecuteChanged so the command state updates.
        /// </summary>
        public bool CreatingPRoject
        {
            get => creatingProject;
            set => SetProperty(ref creatingProject, value);
        }

        public Ralvitra.Model.Project.Project CreatedProject { get; set; }
        public DelegateCommand CreateNewProjectCommand { get; set; }

        /// <summary>
        /// Names of all existing projects, loaded on arrival and used to pick a default name that
        /// is not taken.
        /// </summary>
        public List<string> NotAllowedProjectNames
        {
            get => notAllowedProjectNames;
            set => SetProperty(ref notAllowedProjectNames, value);
        }
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;

        private readonly IPageDialogService dialogService;
        private readonly IEventAggregator eventAggregator;

        private List<string> notAllowedProjectNames;

        private bool creatingProject;
        /// <summary>
        /// Name of the view model that opened this page, from the "parent" parameter; an empty or
        /// unmatched value takes the default route.
        /// </summary>
        private string parent = "";
        public CreateProjectPageViewModel(INavigationService  navigationService, IModelProvider modelProvider, IPageDialogService dialogService, IEventAggregator eventAggregator)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;

            CreateNewProjectCommand = new DelegateCommand(CreateProjectTapped, () => !CreatingPRoject);
            CreatedProject = new Ralvitra.Model.Project.Project();
            NotAllowedProjectNames = new List<string>();
        }

        private async void CreateProjectTapped()
        {
            // Disabling the command first stops a second tap from starting another create while
            // the awaits below run.
            CreatingPRoject = true;
            CreateNewProjectCommand.RaiseCanExecuteChanged();

            try
            {
                // CreatedProject.RalvitraProjectId is read right after this call, so the create must
                // fill in the new id before the settings and summaries use it.
                await modelProvider.CreateRalvitraProject(CreatedProject);

                var userSystem = await modelProvider.GetApplicationSettings();

                userSystem.LastProjectId = CreatedProject.RalvitraProjectId;

                await modelProvider.SaveAppSettings(userSystem);

                // Settings are read for the current AppSystemId, and only those in the Project
                // group become aggregations of the new project, copying color, order, input and
                // type.
                var settings = await modelProvider.GetUserAggregationSettingsList(userSystem.AppSystemId);
                var projectSettings = settings.ToList().Where(g => g.Group == Model.Settings.AggregationGroup.Project).ToList();

                if (projectSettings.Any())
                {
                    foreach (var ps in projectSettings)
                    {
                        var pa = new Ralvitra.Model.Project.ProjectAggregation
                        {
                            Color = ps.Color,
                            Order = ps.Order,
                            Input = ps.Input,
                            Type = ps.Type,
                            ProjectId = CreatedProject.RalvitraProjectId
                        };

                        await modelProvider.CreateProjectAggregation(pa);
                    }
                }
                // The flag is cleared before the permission step, so the command is usable again
                // even if permission is refused or navigation fails.
                CreatingPRoject = false;
                CreateNewProjectCommand.RaiseCanExecuteChanged();

                // Published only after the settings and the aggregations are saved.
                eventAggregator.GetEvent<Events.ProjectSwitchedEvent>().Publish();
                try
                {
                    // Permission is requested only when not already granted, and the new status is
                    // read back from the returned dictionary.
                    var locPermStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (locPermStatus != PermissionStatus.Granted)
                    {
                        var resLocPermStatus = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        locPermStatus = resLocPermStatus[Permission.Location];
                    }

                    // Granted navigates; Unknown stays here with no message; any other status
                    // shows an alert and stays here.
                    if (locPermStatus == PermissionStatus.Granted)
                    {
                        try
                        {
                            // With Prism's relative paths each "../" removes one page from the
                            // stack before the tabbed page is pushed, so when opened from the
                            // project info page two pages are removed.
                            if(parent == nameof(ProjectsListPageViewModel))
                            {
                                await navigationService.NavigateAsync(@"../RalvitraTabbedPage?createTab=ProjectInfoPage&createTab=SessionsListPage");
                            }
                            else if(parent == nameof(ProjectInfoPageViewModel))
                            {
                                await navigationService.NavigateAsync(@"../../RalvitraTabbedPage?createTab=ProjectInfoPage&createTab=SessionsListPage");
                            }
                            else
                            {
                                await navigationService.NavigateAsync(@"../RalvitraTabbedPage?createTab=ProjectInfoPage&createTab=SessionsListPage");
                            }
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }                    
                    else if(locPermStatus != PermissionStatus.Unknown)
                    {
                        await dialogService.DisplayAlertAsync("Location Denied", "Project Page requires location permissions.", "OK");
                    }
                }
                catch (Exception e)
                {

                    Crashes.TrackError(e);
                }
            }
            catch (Exception e)
            {
                // Reached when the create or a save fails before the reset above, so the command
                // is re-enabled here.
                Crashes.TrackError(e);
                CreatingPRoject = false;
                CreateNewProjectCommand.RaiseCanExecuteChanged();
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if(parameters.ContainsKey("parent"))
            {
                // A value that is not a string sets parent to null, which takes the default route.
                parent = parameters["parent"] as string;
            }
            var query = await modelProvider.GetRalvitraProjects();

            NotAllowedProjectNames = query.Select(r => r.Name).ToList();

            var settings = await modelProvider.GetApplicationSettings();
            if (settings != null)
            {
                int startNumber = 1;
                // Tries numbers from 1 upward until the formatted name is free; with the template
                // "Project {0}" and "Project 1" and "Project 2" taken, it tries 1 and 2, then
                // settles on "Project 3".
                string nameToTry = string.Format(settings.ProjectNameTemplate, startNumber);
                while (NotAllowedProjectNames.Contains(nameToTry))
                {
                    startNumber++;
                    nameToTry = string.Format(settings.ProjectNameTemplate, startNumber);
                }

                CreatedProject.Name = nameToTry;
            }
            else
            {
                // Without settings, "Project" is used if free; otherwise the number is the count
                // of all projects plus one, so with "Project" and "Alpha" existing the name
                // becomes "Project 3".
                if (NotAllowedProjectNames.Contains("Project"))
                {
                    CreatedProject.Name = $"Project {NotAllowedProjectNames.Count + 1}";
                }
                else
                {
                    CreatedProject.Name = "Project";
                }
            }
        }
    }
}
