/*
 * Declares a page view model for creating a user-level aggregation setting. It has three option
 * collections, each with a settable selection, an int Order, and commands to pick a color and to
 * create. It has no delete command, unlike the edit variant in this document.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using static Ralvitra.ViewModels.Common.AggregationUtils;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.User
{
    public interface ICreateUserAggregationSettingsPageViewModel : IBasePageViewModel
    {
        ObservableCollection<AggregationInput> AvailableInputs { get; set; }
        AggregationInput SelectedInput { get; set; }
        ObservableCollection<string> Colors { get; set; }
        string SelectedColor { get; set; }
        ObservableCollection<AggregationInputType> AggregationTypes { get; set; }
        AggregationInputType SelectedType { get; set; }
        int Order { get; set; }
        DelegateCommand PickColorCommand { get; }
        DelegateCommand CreateAggregationCommand { get; }
    }
}
