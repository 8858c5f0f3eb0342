/*
 * Popup page whose content and behaviour all come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeltaDeflectionFormulaPopupPage : PopupPage
    {
        public DeltaDeflectionFormulaPopupPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
