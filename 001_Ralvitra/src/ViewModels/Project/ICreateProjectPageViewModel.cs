/*
 * Declares a project-creation page view model with a busy flag, the created project, a create
 * command and a list of names.
 */
using Ralvitra.Model.Project;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;

namespace Ralvitra.ViewModels.Project
{
    public interface ICreateProjectPageViewModel : IBasePageViewModel
    {
        bool CreatingPRoject { get; set; }
        /// <summary>
        /// Inside Ralvitra.ViewModels.Project a bare Project names this namespace, so the model
        /// type needs the Model.Project prefix.
        /// </summary>
        Model.Project.Project CreatedProject { get; set; }
        DelegateCommand CreateNewProjectCommand { get; }
        List<string> NotAllowedProjectNames { get; set; }
    }
}
