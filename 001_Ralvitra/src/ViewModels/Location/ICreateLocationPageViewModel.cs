/*
 * View model for creating a location: it runs the create command, reports whether taking pictures
 * is supported, takes pictures and lists the files with a command to delete one, and holds names
 * the new location may not use.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Xamarin.Forms;

using Ralvitra.Model.Location;

namespace Ralvitra.ViewModels.Location
{
	public interface ICreateLocationPageViewModel : IBasePageViewModel
	{

        bool CreatingLocation { get; set; }
        bool HasPictures { get; set; }
        bool TakingAPicture { get; set; }

        int SessionId { get; set; }

        RalvitraLocation CreatedLocation { get; set; }

        DelegateCommand CreateNewLocationCommand { get; }

        bool SupportsTakingPictures { get; set; }
        
        DelegateCommand TakeAPictureCommand { get; }
        DelegateCommand<RalvitraLocationFile> DeletePicFromList { get; }

		ObservableCollection<RalvitraLocationFile> Files { get; set; }

		List<string> NotAllowedLocationNames { get; set; }
	}
}
