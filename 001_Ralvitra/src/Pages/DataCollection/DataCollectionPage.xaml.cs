/*
 * Code-behind for a XAML-compiled page that only loads its markup through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.DataCollection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataCollectionPage : ContentPage
    {
        public DataCollectionPage()
        {
            InitializeComponent();
        }
    }
}
