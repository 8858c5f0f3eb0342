/*
 * Builds the project info page by loading its XAML-compiled layout on construction; the class also
 * takes part in Prism navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Ralvitra.Database;
using Ralvitra.Enums;
using Ralvitra.PopupPages;
using Prism.Services;
using Ralvitra.Localization;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Ralvitra.Pages.Main;
using Ralvitra.Helpers;

namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectInfoPage : ContentPage, INavigationAware
    {
        public ProjectInfoPage()
        {
            // Named XAML elements are assigned here, so this call must come before any code that
            // uses them.
            InitializeComponent();
        }
    }
}
