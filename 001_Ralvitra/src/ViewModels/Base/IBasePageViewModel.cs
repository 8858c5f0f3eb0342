/*
 * Base page view model: Prism navigation hooks plus title, subtitle and icon.
 */
using Prism.Navigation;

namespace Ralvitra.ViewModels.Base
{
	public interface IBasePageViewModel : INavigationAware
	{
		string Title { get; set; }

		string SubTitle { get; set; }

		string Icon { get; set; }
	}
}
