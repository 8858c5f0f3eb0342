/*
 * Builds, in code, the list cell for one location aggregation: a rotated, colour-filled card with
 * a title, a sub-label and a value with units, plus Edit and Delete context actions. Text and
 * colour bind to the item the cell is given as its binding context. The two commands bind through
 * the page's own binding context, so whatever object is set there must expose both command
 * properties. Colours and styles come from FindStaticResource, which checks the page's resources
 * before the application's.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    public partial class LocationInfoPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Each call builds a new, separate view tree, so the cells share nothing but the resource
        /// values they look up.
        /// </summary>
        private ViewCell CreateLocationAggregationCell()
        {
            var cell = new ViewCell();

            var editItem = new MenuItem { Text = "Edit" };
            // Setting the source to the page makes this path resolve against the page rather than
            // the cell's item, while the "." parameter binding passes the item itself, so the
            // command learns which aggregation was chosen.
            editItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.LocationAggregationEditCommand", source: this));
            editItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            cell.ContextActions.Add(editItem);

            // Built the same way as Edit, but flagged destructive so the platform can style it as
            // such.
            var deleteItem = new MenuItem { Text = "Delete", IsDestructive = true };
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.LocationAggregationDeleteCommand", source: this));
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            cell.ContextActions.Add(deleteItem);

            // The whole card is rotated a quarter turn, so the rows laid out below run top to
            // bottom before rotation. The 1-unit padding keeps the frame off the container's
            // edges.
            var container = new ContentView
            {
                Rotation = 90d,
                Padding = new Thickness(1d)
            };

            // Shadow is enabled only on Android, and the right margin is zero while the other
            // sides get 4.
            var frame = new Frame
            {
                Margin = new Thickness(4d, 4d, 0d, 4d),
                Padding = new Thickness(0d),
                HasShadow = Device.RuntimePlatform == Device.Android
            };
            frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color"));
            // Binding both background and border to Color makes the border match the fill.
            frame.SetBinding(Frame.BorderColorProperty, new Binding("Color"));

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // This star row holds nothing, so it takes the leftover height and pushes the value
            // row down to the bottom of the card.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, new Binding("Label"));
            titleLabel.TextColor = (Color)FindStaticResource("Grey50");
            titleLabel.Style = (Style)FindStaticResource("LargeLabelStyle");
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            titleLabel.Margin = new Thickness(8d, 8d, 8d, 4d);
            grid.Children.Add(titleLabel);

            var subLabel = new Label();
            subLabel.SetBinding(Label.TextProperty, new Binding("SubLabel"));
            subLabel.TextColor = (Color)FindStaticResource("Grey50");
            subLabel.Style = (Style)FindStaticResource("NormalLabelStyle");
            Grid.SetRow(subLabel, 1);
            Grid.SetColumn(subLabel, 0);
            subLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            subLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            subLabel.LineBreakMode = LineBreakMode.TailTruncation;
            subLabel.Margin = new Thickness(8d, 0d, 8d, 4d);
            grid.Children.Add(subLabel);

            // The value and its units sit side by side, centred horizontally in the last row.
            var valueLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(8d)
            };
            Grid.SetRow(valueLayout, 3);
            Grid.SetColumn(valueLayout, 0);

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.TextColor = (Color)FindStaticResource("Grey50");
            valueLabel.Style = (Style)FindStaticResource("LargeLabelStyle");
            valueLabel.LineBreakMode = LineBreakMode.TailTruncation;
            valueLayout.Children.Add(valueLabel);

            var unitsLabel = new Label();
            unitsLabel.SetBinding(Label.TextProperty, new Binding("UnitsLabel"));
            unitsLabel.TextColor = (Color)FindStaticResource("Grey50");
            unitsLabel.Style = (Style)FindStaticResource("LargeLabelStyle");
            unitsLabel.LineBreakMode = LineBreakMode.TailTruncation;
            valueLayout.Children.Add(unitsLabel);

            grid.Children.Add(valueLayout);

            // The tree nests grid inside frame inside the rotated container, which becomes the
            // cell's view.
            frame.Content = grid;
            container.Content = frame;
            cell.View = container;
            return cell;
        }

        private object FindStaticResource(string key)
        {
            // A page with no resource dictionary, or one without the key, falls back to the
            // application's resources. If the key is missing there too, the indexer lookup fails
            // rather than returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
