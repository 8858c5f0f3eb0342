/*
 * Navigation page that tells Prism, via INavigationPageOptions, to clear its page stack on
 * navigation instead of pushing onto it.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RalvitraCrearNavigationPage : NavigationPage, INavigationPageOptions
	{
		public RalvitraCrearNavigationPage()
		{
			InitializeComponent();
		}

		public bool ClearNavigationStackOnNavigation => true;
	}
}
