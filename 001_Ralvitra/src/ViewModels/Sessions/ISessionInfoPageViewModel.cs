/*
 * Declares a tabbed session info view model with the RalvitraSession, two double averages, two
 * flags, two Microcharts charts, map pins and one command.
 */
using Ralvitra.Model.Session;
using Ralvitra.ViewModels.Base;
using Microcharts;
using Prism.Commands;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;

namespace Ralvitra.ViewModels.Sessions
{
    public interface ISessionInfoPageViewModel : IBaseTabbedPageViewModel
    {
        RalvitraSession Session { get; set; }
        /// <summary>
        /// These are non-nullable doubles, so implementers must supply some numeric value even when
        /// there is nothing to average.
        /// </summary>
        double AverageE { get; set; }
        double AverageD { get; set; }
        bool HasDropCount { get; set; }
        bool DisplayCompactionStatistics { get; set; }
        Chart DropCountChart { get; set; }
        Chart CompactionChart { get; set; }
        ObservableCollection<Pin> Locations { get; set; }
        DelegateCommand CreateSessionCommand { get; }
    }
}
