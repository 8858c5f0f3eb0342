using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.About
{
    /// <summary>
    /// The app's name and the version of this build, as 002_part's ThisAssembly records it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            // SemVer.Patch counts the commits, so it differs from BaseVersion.Patch.
            VersionLabel.Text = $"Version {ThisAssembly.Git.SemVer.Major}.{ThisAssembly.Git.SemVer.Minor}.{ThisAssembly.Git.SemVer.Patch}{ThisAssembly.Git.SemVer.DashLabel}";
            BranchLabel.Text = $"Branch {ThisAssembly.Git.Branch}";
            CommitLabel.Text = $"Commit {ThisAssembly.Git.Commit}" + (ThisAssembly.Git.IsDirty ? " (modified)" : "");
        }
    }
}
