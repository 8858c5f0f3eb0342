/*
 * View model for a page showing the app version and a list of patch notes.
 */
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Base;

namespace Ralvitra.ViewModels.About
{
	public interface IVersionPageViewModel : IBasePageViewModel
	{
	    string Version { get; }
	    ObservableCollection<string> PatchNotes { get; set; }
	}
}
