/*
 * Builds, in code, the list cell that shows one project aggregation on the statistics settings
 * page, and looks up the colors and styles it uses. The cell's text and color bindings read Label,
 * SubLabel, Value, UnitsLabel and Color from the row item, while its Edit and Delete context
 * actions bind to commands on the page's own binding context. GetResource checks the page's
 * resources first and then the application's, so it needs Application.Current to be set whenever
 * the page lacks a key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    public partial class StatisticsSettingsPage : ContentPage {

        private ViewCell CreateProjectAggregationCell ()
        {
            var editItem = new MenuItem { Text = "Edit" };
            // With the page as the binding source, this path reaches the page's view model rather
            // than the row item, while the "." parameter passes the row item itself, so one
            // command serves every row.
            editItem.SetBinding (MenuItem.CommandProperty, new Binding ("BindingContext.ProjectAggregationEditCommand", source: this));
            editItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));

            var deleteItem = new MenuItem { Text = "Delete", IsDestructive = true };
            // Wired the same way as Edit, so the delete command also receives the tapped row's
            // item as its parameter.
            deleteItem.SetBinding (MenuItem.CommandProperty, new Binding ("BindingContext.ProjectAggregationDeleteCommand", source: this));
            deleteItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));

            var cell = new ViewCell ();
            cell.ContextActions.Add (editItem);
            cell.ContextActions.Add (deleteItem);

            // The whole cell content is turned a quarter turn, so the grid rows below run sideways
            // on screen rather than top to bottom.
            var contentView = new ContentView
            {
                Rotation = 90,
                Padding = new Thickness (1)
            };

            var frame = new Frame
            {
                Margin = new Thickness (4, 4, 0, 4),
                Padding = new Thickness (0),
                HasShadow = Device.RuntimePlatform == Device.Android
            };
            // Background and border both follow the item's Color, so the card shows as one solid
            // block; the shadow is turned on only when running on Android.
            frame.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("Color"));
            frame.SetBinding (Frame.BorderColorProperty, new Binding ("Color"));

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            // Rows 0 and 1 size to the two labels, row 2 has the default star height and takes the
            // leftover space, and row 3 sizes to the value line, which pushes the value to the far
            // end of the card.
            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add (new RowDefinition ());
            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

            var label = new Label
            {
                TextColor = (Color)GetResource ("Grey50"),
                Style = (Style)GetResource ("LargeLabelStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness (8, 8, 8, 4)
            };
            label.SetBinding (Label.TextProperty, new Binding ("Label"));
            Grid.SetRow (label, 0);
            Grid.SetColumn (label, 0);
            grid.Children.Add (label);

            var subLabel = new Label
            {
                TextColor = (Color)GetResource ("Grey50"),
                Style = (Style)GetResource ("NormalLabelStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness (8, 0, 8, 4)
            };
            subLabel.SetBinding (Label.TextProperty, new Binding ("SubLabel"));
            Grid.SetRow (subLabel, 1);
            Grid.SetColumn (subLabel, 0);
            grid.Children.Add (subLabel);

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness (8)
            };
            // Row 3 is set before the layout is added to the grid, and nothing is placed in row 2,
            // so it stays empty as a spacer.
            Grid.SetRow (stackLayout, 3);
            Grid.SetColumn (stackLayout, 0);

            var valueLabel = new Label
            {
                TextColor = (Color)GetResource ("Grey50"),
                Style = (Style)GetResource ("LargeLabelStyle"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            valueLabel.SetBinding (Label.TextProperty, new Binding ("Value"));
            stackLayout.Children.Add (valueLabel);

            // Value and units sit side by side in the horizontal stack, each truncated at its tail
            // when space runs out.
            var unitsLabel = new Label
            {
                TextColor = (Color)GetResource ("Grey50"),
                Style = (Style)GetResource ("LargeLabelStyle"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            unitsLabel.SetBinding (Label.TextProperty, new Binding ("UnitsLabel"));
            stackLayout.Children.Add (unitsLabel);

            grid.Children.Add (stackLayout);

            frame.Content = grid;
            contentView.Content = frame;
            cell.View = contentView;
            return cell;
        }

        private object GetResource (string key)
        {
            // A key found in the page's dictionary wins over an application-wide entry with the
            // same name.
            if (Resources != null && Resources.TryGetValue (key, out var value))
                return value;
            // No check is made here, so a key missing from both dictionaries is left to the
            // application dictionary's indexer to handle.
            return Application.Current.Resources[key];
        }
    }
}
