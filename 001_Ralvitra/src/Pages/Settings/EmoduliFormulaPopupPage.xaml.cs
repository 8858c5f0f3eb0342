/*
 * A popup page whose content comes entirely from its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmoduliFormulaPopupPage : PopupPage
    {
        public EmoduliFormulaPopupPage()
        {
            // Builds the XAML-declared controls; without it the popup shows nothing.
            InitializeComponent();
        }
    }
}
