/*
 * Popup page whose content is defined in its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class FormulaPopupPage : PopupPage
	{
		public FormulaPopupPage()
		{
			// Builds the visual tree from the XAML; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
