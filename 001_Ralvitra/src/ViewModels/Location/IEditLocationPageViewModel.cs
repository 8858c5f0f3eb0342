/*
 * Declares the contract for a location-editing page view model. It has bool flags for operations
 * in progress, the edited RalvitraLocation with an observable file collection, and commands for
 * saving, deleting and picture handling. It also declares two asynchronous methods that return
 * Task<bool>.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Location
{
    public interface IEditLocationPageViewModel : IBasePageViewModel
    {
        bool GpsMonitoring { get; set; }
        bool TakingAPicture { get; set; }
        bool DeletingLocation { get; set; }
        bool ChangingLocation { get; set; }
        bool HasPictures { get; set; }
        RalvitraLocation Location { get; set; }
        DelegateCommand PageUloading { get; }
        DelegateCommand SaveLocationCommand { get; }
        DelegateCommand DeleteLocationCommand { get; }
        DelegateCommand StartLocationListening { get; }
        DelegateCommand TakeAPictureCommand { get; }
        /// <summary>
        /// Generic command: the RalvitraLocationFile bound to the tapped item arrives as the
        /// execute parameter.
        /// </summary>
        DelegateCommand<RalvitraLocationFile> DeletePicFromList { get; }
        ObservableCollection<RalvitraLocationFile> Files { get; set; }
        List<string> NotAllowedLocationNames { get; set; }
        /// <summary>
        /// Both methods are awaitable, and the contract leaves the meaning of the returned bool to
        /// implementers.
        /// </summary>
        Task<bool> StopLocationListening();
        Task<bool> CleanTemporaryFiles();
    }
}
