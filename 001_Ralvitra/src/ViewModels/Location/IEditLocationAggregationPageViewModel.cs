/*
 * Declares the members an aggregation-editing page view model exposes for binding. These are three
 * ObservableCollections, each paired with a settable current selection, an int Order, and three
 * parameterless Prism DelegateCommands. The interface holds no state or logic, so implementers
 * decide how selections feed the save and delete commands.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Location
{
    public interface IEditLocationAggregationPageViewModel : IBasePageViewModel
    {
        ObservableCollection<AggregationInput> AvailableInputs { get; set; }
        AggregationInput SelectedInput { get; set; }
        ObservableCollection<string> Colors { get; set; }
        string SelectedColor { get; set; }
        ObservableCollection<AggregationInputType> AggregationTypes { get; set; }
        AggregationInputType SelectedType { get; set; }
        int Order { get; set; }
        DelegateCommand PickColorCommand { get; }
        DelegateCommand SaveAggregationCommand { get; }
        DelegateCommand DeleteAggregationCommand { get; }
    }
}
