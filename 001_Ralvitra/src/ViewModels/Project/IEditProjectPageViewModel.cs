/*
 * Declares a project-editing page view model with two busy flags, the edited project, save and
 * delete commands, and a list of names.
 */
using Ralvitra.Model.Project;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;

namespace Ralvitra.ViewModels.Project
{
    public interface IEditProjectPageViewModel : IBasePageViewModel
    {
        bool DeletingProject { get; set; }
        bool ChangingProject { get; set; }
        Model.Project.Project Project { get; set; }
        DelegateCommand SaveProjectCommand { get; }
        DelegateCommand DeleteProjectCommand { get; }
        /// <summary>
        /// A plain List&lt;string&gt; raises no change notifications when items are added or
        /// removed.
        /// </summary>
        List<string> NotAllowedProjectNames { get; set; }
    }
}
