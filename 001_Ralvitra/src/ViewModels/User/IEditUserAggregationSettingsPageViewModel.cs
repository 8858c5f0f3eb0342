/*
 * Declares the members a user-level aggregation-editing page view model exposes for binding. These
 * are three ObservableCollections with settable selections, an int Order, and commands to pick a
 * color, save and delete. No logic lives here, so implementers decide how selections flow into
 * saving and deleting.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.User
{
    public interface IEditUserAggregationSettingsPageViewModel : IBasePageViewModel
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
