// Stands in for OxyPlot.Xamarin.Forms: PlotView keeps its bound PlotModel (Model="{Binding ...}");
// nothing is drawn.
using OxyPlot;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }
    }
}
