/*
 * View model listing the user's licenses, with a refresh command, a reloading flag and a HasData
 * flag for the empty case.
 */
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Base;
using Ralvitra.Model.User;
using Prism.Commands;

namespace Ralvitra.ViewModels.License
{
	public interface ILicensesListPageViewModel : IBasePageViewModel
	{
		ObservableCollection<Model.User.License> Licenses { get; set; }
		DelegateCommand RefreshLicensesCommand { get; }
		bool ReloadingLicenses { get; set; }
		bool HasData { get; set; }
	}
}
