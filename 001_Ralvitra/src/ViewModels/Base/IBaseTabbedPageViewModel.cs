/*
 * Base tab view model: Prism navigation, active and destroy hooks, titles and an initialised flag.
 */
using Prism;
using Prism.Navigation;

namespace Ralvitra.ViewModels.Base
{
	public interface IBaseTabbedPageViewModel : INavigationAware, IActiveAware, IDestructible
	{
		string Title { get; set; }

		string SubTitle { get; set; }

		bool HasInitialized { get; set; }
	}
}
