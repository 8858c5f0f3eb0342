/*
 * Edits or deletes the project passed in the "Project" navigation parameter. On arrival it sets
 * the page title and gathers the names of all other projects. Save and delete each set a busy flag
 * that disables their own command until the operation ends, whether it succeeds or fails, and both
 * go back on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Model.Project;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.Project
{
	public class EditProjectPageViewModel : BasePageViewModel, IEditProjectPageViewModel
	{
		private readonly INavigationService navigationService;
		private readonly IModelProvider modelProvider;
		private readonly IPageDialogService dialogService;
		private List<string> notAllowedProjectNames;
		private bool changingProject;
		private bool deletingProject;
		private Ralvitra.Model.Project.Project project;

		public EditProjectPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider)
		{
			this.navigationService = navigationService;
			this.modelProvider = modelProvider;
			this.dialogService = dialogService;
			this.NotAllowedProjectNames = new List<string>();

			// Each command can run only while its busy flag is false, and every change to a flag
			// is followed by RaiseCanExecuteChanged so bound controls refresh.
			SaveProjectCommand = new DelegateCommand(SaveProjectTapped, () => !ChangingProject);
			DeleteProjectCommand = new DelegateCommand(DeleteProjectTapped, () => !DeletingProject);
		}

		private async void DeleteProjectTapped()
		{
			if (await dialogService.DisplayAlertAsync("Delete Project",
				"Are you sure you want to delete " + Project.Name, "Yes", "No"))
			{
				DeletingProject = true;
				DeleteProjectCommand.RaiseCanExecuteChanged();
				try
				{
					// Settings are read before the delete so LastProjectId can be compared with
					// the removed project's id; when they match it is cleared and saved, so the
					// stored setting no longer names the deleted project.
					var appsettings = await modelProvider.GetApplicationSettings();
					await modelProvider.DeleteRalvitraProject(Project.RalvitraProjectId);
					if (appsettings.LastProjectId == Project.RalvitraProjectId)
					{
						appsettings.LastProjectId = null;
						await modelProvider.SaveAppSettings(appsettings);
					}

					DeletingProject = false;
					DeleteProjectCommand.RaiseCanExecuteChanged();
					await navigationService.GoBackAsync();
				}
				catch (Exception e)
				{
					Crashes.TrackError(e);
					DeletingProject = false;
					DeleteProjectCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private async void SaveProjectTapped()
		{
			ChangingProject = true;
			SaveProjectCommand.RaiseCanExecuteChanged();
			try
			{
				await modelProvider.SaveRalvitraProject(Project);
				// Navigation errors are ignored here, so a failed GoBackAsync still reaches the
				// flag reset below.
				try
				{
					await navigationService.GoBackAsync();
				}
				catch
				{
				}


				ChangingProject = false;
				SaveProjectCommand.RaiseCanExecuteChanged();
			}
			catch (Exception)
			{
				// A failed save also clears the busy flag, so Save becomes available again on the
				// still-open page.
				ChangingProject = false;
				SaveProjectCommand.RaiseCanExecuteChanged();
			}
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			// Without a valid "Project" parameter, Project and Title keep their previous values.
			if (parameters.ContainsKey("Project"))
			{
				this.Project = parameters["Project"] as Ralvitra.Model.Project.Project;
				if (this.Project != null)
				{
					Title = "Edit " + Project.Name;
				}
			}

			var items = await modelProvider.GetRalvitraProjects();
			// Collects every other project's name, leaving out this project's current name. When
			// the "Project" parameter is missing or invalid, every name is collected.
			NotAllowedProjectNames = items.Where(r => project == null || r.RalvitraProjectId != project.RalvitraProjectId).Select(r => r.Name).ToList();
		}

		public bool DeletingProject
		{
			get => deletingProject;
			set => SetProperty(ref deletingProject, value);
		}

		public bool ChangingProject
		{
			get => changingProject;
			set => SetProperty(ref changingProject, value);
		}

		public Ralvitra.Model.Project.Project Project
		{
			get => project;
			set => SetProperty(ref project, value);
		}

		public DelegateCommand SaveProjectCommand { get; set; }
		public DelegateCommand DeleteProjectCommand { get; set; }
		public List<string> NotAllowedProjectNames { get => notAllowedProjectNames; set => SetProperty(ref notAllowedProjectNames, value); }
	}
}
