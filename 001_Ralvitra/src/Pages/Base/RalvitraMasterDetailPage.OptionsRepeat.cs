using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{
    /// <summary>
    /// RALVITRA MasterDetailPage in lieu of Prism's PrismMasterDetailPage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RalvitraMasterDetailPage : MasterDetailPage, IMasterDetailPageOptions
    {
    }
}
