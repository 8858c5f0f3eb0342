/*
 * Shows a Rg.Plugins popup page whose whole layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeflectionFormulaPopupPage : PopupPage
    {
        public DeflectionFormulaPopupPage()
        {
            // Builds the controls declared in the paired XAML; without this call the popup stays
            // empty.
            InitializeComponent();
        }
    }
}
