/*
 * Declares a tabbed list page view model. It holds the current RalvitraSession, four busy flags,
 * HasData, an observable RalvitraLocation collection, and commands to load the list, create an
 * item and act on one item.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Location
{
    public interface ILocationListPageViewModel : IBaseTabbedPageViewModel
    {
        Model.Session.RalvitraSession Session { get; set; }
        bool RefreshingList { get; set; }
        bool CreatingLocation { get; set; }
        bool DeletingLocation { get; set; }
        bool NavigatingToLocation { get; set; }
        bool HasData { get; set; }
        ObservableCollection<RalvitraLocation> Locations { get; set; }
        DelegateCommand LoadLocationsCommand { get; }
        DelegateCommand CreateLocationCommand { get; }
        /// <summary>
        /// The three generic commands each receive the RalvitraLocation bound to the item the user
        /// acted on.
        /// </summary>
        DelegateCommand<RalvitraLocation> LocationTappedCommand { get; }
        DelegateCommand<RalvitraLocation> LocationEditCommand { get; }
        DelegateCommand<RalvitraLocation> LocationDeleteCommand { get; }
    }
}
