/*
 * Declares a tabbed projects list view model with status flags, an observable project collection
 * and five commands, three of which take a project as their parameter.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Project
{
    public interface IProjectsListViewModel : IBaseTabbedPageViewModel
    {
        bool RefreshingList { get; set; }
        bool CreatingProject { get; set; }
        bool DeletingProject { get; set; }
        bool HasData { get; set; }
        /// <summary>
        /// Qualified as Model.Project.Project because, inside this namespace, the bare name
        /// resolves to the Ralvitra.ViewModels.Project namespace itself.
        /// </summary>
        ObservableCollection<Model.Project.Project> Projects { get; set; }
        DelegateCommand LoadProjectsCommand { get; }
        DelegateCommand CreateProjectCommand { get; }
        DelegateCommand<Model.Project.Project> ProjectTappedCommand { get; }
        DelegateCommand<Model.Project.Project> ProjectEditCommand { get; }
        DelegateCommand<Model.Project.Project> ProjectDeleteCommand { get; }
    }
}
