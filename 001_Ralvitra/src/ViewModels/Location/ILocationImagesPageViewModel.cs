/*
 * Declares a tabbed-page view model over a location's files: the RalvitraLocation, an observable
 * file collection, three status flags and two commands.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Location
{
    public interface ILocationImagesPageViewModel : IBaseTabbedPageViewModel
    {
        RalvitraLocation Location { get; set; }
        ObservableCollection<RalvitraLocationFile> Files { get; set; }
        bool HasData { get; set; }
        bool LoadingPicture { get; set; }
        bool TakingAPicture { get; set; }
        DelegateCommand TakeAPictureCommand { get; }
        /// <summary>
        /// Takes the tapped RalvitraLocationFile as its parameter, and string-based bindings must
        /// use this exact member name.
        /// </summary>
        DelegateCommand<RalvitraLocationFile> ListItemTapepdCommand { get; }
    }
}
