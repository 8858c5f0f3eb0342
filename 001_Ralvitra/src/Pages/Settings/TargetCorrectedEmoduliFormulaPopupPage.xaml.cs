/*
 * A popup page whose layout and content come entirely from its XAML markup, compiled when the app
 * is built.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetCorrectedEmoduliFormulaPopupPage : PopupPage
    {
        public TargetCorrectedEmoduliFormulaPopupPage()
        {
            // Builds the controls declared in the XAML; without this call the popup opens empty.
            InitializeComponent();
        }
    }
}
