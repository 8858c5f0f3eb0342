/*
 * Declares a tabbed project info view model with the project, a display flag, a Microcharts Chart,
 * an observable collection of map pins and one command.
 */
using Ralvitra.Model.Project;
using Ralvitra.ViewModels.Base;
using Microcharts;
using Prism.Commands;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;

namespace Ralvitra.ViewModels.Project
{
    public interface IProjectInfoPageViewModel : IBaseTabbedPageViewModel
    {
        Model.Project.Project Project { get; set; }
        bool DisplayCompactionStatistics { get; set; }
        Chart CompactionChart { get; set; }
        ObservableCollection<Pin> Locations { get; set; }
        DelegateCommand CreateProjectCommand { get; }
    }
}
