/*
 * Builds the version page's data once, in the constructor: it initializes the injected information
 * provider, copies its app version and fills a list of patch notes.
 */
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Ralvitra.Services.InfoProvider;

namespace Ralvitra.ViewModels.About
{
    public class VersionPageViewModel : BasePageViewModel, IVersionPageViewModel
    {
        public VersionPageViewModel(IInformationProvider provider)
        {
            provider.Init();
            Version = provider.AppVersion;
            // The patch notes are fixed strings written here, not values read from the provider.
            PatchNotes = new ObservableCollection<string>() {
            "Export option Fixed for West Cultures",
            "Date format changed in Export",
            "Other, minor Bug fixes"};
        }

        public string Version { get; set; }
        public ObservableCollection<string> PatchNotes { get; set; }
    }
}
