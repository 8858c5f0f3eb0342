/*
 * Declares a tabbed sessions list view model. It holds the owning project, status flags, an
 * observable RalvitraSession collection and five commands, three of which take a session as their
 * parameter.
 */
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Sessions
{
    public interface ISessionsListPageViewModel : IBaseTabbedPageViewModel
    {
        /// <summary>
        /// The bare name Project would resolve to the sibling Ralvitra.ViewModels.Project namespace
        /// found while searching outward from Ralvitra.ViewModels.Sessions, so the model type is
        /// qualified.
        /// </summary>
        Model.Project.Project Project { get; set; }
        bool RefreshingList { get; set; }
        bool CreatingSession { get; set; }
        bool DeletingSesison { get; set; }
        bool HasData { get; set; }
        ObservableCollection<RalvitraSession> Sessions { get; set; }
        DelegateCommand LoadSessionsCommand { get; }
        DelegateCommand CreateSessionCommand { get; }
        DelegateCommand<RalvitraSession> SessionTappedCommand { get; }
        DelegateCommand<RalvitraSession> SessionEditCommand { get; }
        DelegateCommand<RalvitraSession> SessionDeleteCommand { get; }
    }
}
