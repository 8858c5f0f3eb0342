using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings {
    public partial class StatisticsSettingsPage : global::Xamarin.Forms.ContentPage {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage SSettingsPage;
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(StatisticsSettingsPage));
            SSettingsPage = this.FindByName<global::Xamarin.Forms.ContentPage>("SSettingsPage");
        }
    }
}
