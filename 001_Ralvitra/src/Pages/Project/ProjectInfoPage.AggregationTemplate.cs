using Ralvitra.Model;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
    public partial class ProjectInfoPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// The factory runs once per created cell, so every cell gets its own menu items and views.
        /// </summary>
        DataTemplate LoadDataTemplate() =>
            new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var menuItem = new MenuItem()
                {
                    Text = "Edit"
                };
                // The command lives on the page's view model, but inside the cell the binding
                // context is the row item, so the source is set explicitly and the path goes
                // through BindingContext.
                menuItem.SetBinding(MenuItem.CommandProperty, new Binding { Source = this?.PiPage, Path = "BindingContext.ProjectAggregationEditCommand" });

                // Path "." passes the whole row item, so the command receives the aggregation
                // being edited.
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding { Path = "." });
                viewCell.ContextActions.Add(menuItem);

                var deleteMenuItem = new MenuItem()
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                // Bound the same way as Edit. The row item goes to the view model's delete
                // command.
                deleteMenuItem.SetBinding(MenuItem.CommandProperty, new Binding { Source = this?.PiPage, Path = "BindingContext.ProjectAggregationDeleteCommand" });

                deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding { Path = "." });
                viewCell.ContextActions.Add(deleteMenuItem);

                var cv = new ContentView()
                {
                    Rotation = 90,
                    Padding = new Thickness(1)
                };
                var fr = new Frame()
                {
                    Margin = new Thickness(4, 4, 0, 4),
                    Padding = new Thickness(0),
                };
                // Background and border share the item's Color, so the border blends into the
                // fill.
                fr.SetBinding(Frame.BackgroundColorProperty, new Binding { Path = "Color" });
                fr.SetBinding(Frame.BorderColorProperty, new Binding { Path = "Color" });
                // The shadow is shown on Android only. Other platforms get the default, false.
                fr.HasShadow = new OnPlatform<bool>()
                {
                    iOS = false,
                    Android = true
                };

                var sl = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                };
                // Rows: 0 title, 1 subtitle, 2 a star row that takes the leftover height, 3 value.
                // The empty star row pushes the value to the bottom.
                sl.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                sl.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                sl.RowDefinitions.Add(new RowDefinition());
                sl.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                // The resource indexer throws if "Grey50" or the style key is missing from the
                // application resources.
                var l = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                l.SetValue(Grid.RowProperty, 0);
                l.SetValue(Grid.ColumnProperty, 0);
                l.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                l.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                l.SetValue(Grid.MarginProperty, new Thickness(8, 8, 8, 4));
                l.SetBinding(Label.TextProperty, new Binding { Path = "Label" });
                sl.Children.Add(l);

                var sl2 = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["NormalLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                sl2.SetValue(Grid.RowProperty, 1);
                sl2.SetValue(Grid.ColumnProperty, 0);
                sl2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                sl2.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                sl2.SetValue(Grid.MarginProperty, new Thickness(8, 0, 8, 4));
                sl2.SetBinding(Label.TextProperty, new Binding { Path = "SubLabel" });
                sl.Children.Add(sl2);

                // Value and units sit side by side, centred in the last row.
                var scsl = new StackLayout() { Orientation = StackOrientation.Horizontal };
                scsl.SetValue(Grid.RowProperty, 3);
                scsl.SetValue(Grid.ColumnProperty, 0);
                scsl.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                scsl.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
                scsl.SetValue(Grid.MarginProperty, new Thickness(8));
                var ssl2 = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                ssl2.SetBinding(Label.TextProperty, new Binding { Path = "Value" });
                scsl.Children.Add(ssl2);
                var ssldl2 = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                ssldl2.SetBinding(Label.TextProperty, new Binding { Path = "UnitsLabel" });
                scsl.Children.Add(ssldl2);

                sl.Children.Add(scsl);

                fr.Content = sl;
                cv.Content = fr;
                viewCell.View = cv;

                return viewCell;

            });
    }

}
