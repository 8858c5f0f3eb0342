/*
 * View model for the home tab: it shows the user's project and offers commands to change or open
 * it and to open the map, hardware and settings.
 */
using Ralvitra.ViewModels.Base;
using Ralvitra.Model.Project;
using Prism.Commands;

namespace Ralvitra.ViewModels.Home
{
	public interface IHomePageViewModel : IBaseTabbedPageViewModel
	{
		bool SetProjectVisible { get; set; }
		Ralvitra.Model.Project.Project UserProject { get; set; }
		DelegateCommand ChangeProjectCommand { get; }
		DelegateCommand OpenProjectCommand { get; }
		DelegateCommand OpenMapCommand { get; }
		DelegateCommand OpenHardwareCommand { get; }
		DelegateCommand OpenSettingsCommand { get; }
	}
}
