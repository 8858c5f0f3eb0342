/*
 * View model for creating a location aggregation: the user chooses an input from the available
 * inputs, a color from a list or through the pick command, and a type from the aggregation types,
 * sets an integer order, and then creates the aggregation with its command.
 */
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Ralvitra.Model.Settings;
using static Ralvitra.ViewModels.Common.AggregationUtils;

namespace Ralvitra.ViewModels.Location
{
	public interface ICreateLocationAggregationPageViewModel : IBasePageViewModel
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
