/*
 * Declares the members a session-level aggregation-editing page view model exposes for binding.
 * These are three ObservableCollections with settable selections, an int Order, and commands to
 * pick a color, save and delete. The interface holds no state, so implementers decide how
 * selections feed saving and deleting.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Sessions
{
    public interface IEditSessionAggregationPageViewModel : IBasePageViewModel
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
