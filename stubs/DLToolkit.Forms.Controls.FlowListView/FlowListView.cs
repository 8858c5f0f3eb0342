// Stands in for DLToolkit.Forms.Controls.FlowListView: a ListView that keeps its flow items, column
// template and tap command; nothing is laid out. A host taps an item with TapFlowItem.
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView));
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView));
        public static readonly BindableProperty FlowColumnMinWidthProperty =
            BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d);
        public static readonly BindableProperty FlowItemTappedCommandProperty =
            BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView));

        /// <summary>The items shown in columns (ItemsSource of the underlying list is not used).</summary>
        public IEnumerable FlowItemsSource { get => (IEnumerable)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        /// <summary>The template of one item (one cell of a row).</summary>
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }
        public double FlowColumnMinWidth { get => (double)GetValue(FlowColumnMinWidthProperty); set => SetValue(FlowColumnMinWidthProperty, value); }
        public ICommand FlowItemTappedCommand { get => (ICommand)GetValue(FlowItemTappedCommandProperty); set => SetValue(FlowItemTappedCommandProperty, value); }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        /// <summary>Taps an item, as a finger would: raises FlowItemTapped, then runs
        /// FlowItemTappedCommand with the item when it can execute.</summary>
        public void TapFlowItem(object item)
        {
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
            var command = FlowItemTappedCommand;
            if (command != null && command.CanExecute(item)) command.Execute(item);
        }
    }
}
