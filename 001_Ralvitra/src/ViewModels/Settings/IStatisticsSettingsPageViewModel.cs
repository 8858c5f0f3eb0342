/*
 * Declares a statistics-settings view model holding three parallel groups of default aggregations:
 * one each for projects, sessions and locations. Each group has an
 * ObservableCollection<Aggregation>, a reset command, an add command, and edit and delete commands
 * that receive the Aggregation the user acted on. Three Updating flags are declared, one per
 * group.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Settings
{
    public interface IStatisticsSettingsPageViewModel : IBasePageViewModel
    {
        ObservableCollection<Aggregation> ProjectDefaultAggregations { get; set; }
        bool ProjectAggregationsUpdating { get; set; }
        bool SessionAggregationsUpdating { get; set; }
        bool LocationAggregationsUpdating { get; set; }
        DelegateCommand ProjectAggregationsResetCommand { get; }
        DelegateCommand ProjectAddAggregationCommand { get; }
        DelegateCommand<Aggregation> ProjectAggregationEditCommand { get; }
        DelegateCommand<Aggregation> ProjectAggregationDeleteCommand { get; }
        ObservableCollection<Aggregation> SessionDefaultAggregations { get; set; }
        /// <summary>
        /// Naming differs between groups (ProjectAggregationsResetCommand against
        /// SessionAggregationResetCommand), so bindings must use each name exactly as declared.
        /// </summary>
        DelegateCommand SessionAggregationResetCommand { get; }
        DelegateCommand SessionAddAggregationCommand { get; }
        DelegateCommand<Aggregation> SessionAggregationEditCommand { get; }
        DelegateCommand<Aggregation> SessionAggregationDeleteCommand { get; }
        ObservableCollection<Aggregation> LocationDefaultAggregations { get; set; }
        DelegateCommand LocationAggregationResetCommand { get; }
        DelegateCommand LocationAddAggregationCommand { get; }
        DelegateCommand<Aggregation> LocationAggregationEditCommand { get; }
        DelegateCommand<Aggregation> LocationAggregationDeleteCommand { get; }
    }
}
