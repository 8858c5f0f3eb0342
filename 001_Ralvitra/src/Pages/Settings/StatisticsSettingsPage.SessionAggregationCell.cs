/*
 * Builds in code the list cell that shows one session statistic as a colored card with a name, a
 * subtitle and a value with units, plus Edit and Delete context actions. The card's text and
 * colors bind to the row's item (Label, SubLabel, Value, UnitsLabel, Color), while both menu
 * commands bind through the page's BindingContext and receive the item as their parameter. Views
 * are assembled from the inside out: labels go into a row and a grid, the grid into a frame, and
 * the frame into a rotated ContentView that the ViewCell holds.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    public partial class StatisticsSettingsPage : ContentPage
    {
        /// <summary>
        /// Builds one session statistic card; the session list's DataTemplate calls it once for
        /// each cell it creates. Each cell therefore gets its own menu items and views, and no
        /// instances are shared between rows.
        /// </summary>
        private ViewCell CreateSessionAggregationCell()
        {
            {
                MenuItem mi1 = new MenuItem { Text = "Edit", };
                // Because source is the page and not the row's item, the command path is resolved
                // against the page's BindingContext, which must expose
                // SessionAggregationEditCommand; the "." binding below passes the row's own item
                // to it.
                mi1.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.SessionAggregationEditCommand", source: this));
                mi1.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

                MenuItem mi2 = new MenuItem
                {
                    Text = "Delete",
                    IsDestructive = true,
                };
                // This follows the Edit item's pattern but binds to
                // SessionAggregationDeleteCommand; IsDestructive lets platforms that support it
                // style the action as destructive.
                mi2.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.SessionAggregationDeleteCommand", source: this));
                mi2.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

                // OnPlatform draws the shadow on Android only and leaves iOS flat.
                Frame vviewFrame = new Frame
                {
                    Margin = new Thickness(4, 4, 0, 4),
                    Padding = new Thickness(0),
                    HasShadow = new OnPlatform<bool>()
                    {
                        iOS = false,
                        Android = true,
                    },
                };
                // Fill and border share the item's Color, so the border is not visible as a
                // separate outline.
                vviewFrame.SetBinding(Frame.BackgroundColorProperty, "Color");
                vviewFrame.SetBinding(Frame.BorderColorProperty, "Color");


                // Row 2 is star-sized by default and holds no child, so it takes the spare height
                // and pushes the value row in row 3 to the bottom of the card; rows 0 and 1 size
                // to their labels.
                Grid cardGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition(),
                        new RowDefinition { Height = GridLength.Auto },
                    },
                };

                // The resource lookups are cast directly, so a key that is missing or holds
                // another type makes cell creation throw.
                Label nameLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LargeLabelStyle"],
                    TextColor = (Color)Application.Current.Resources["Grey50"],
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(8, 8, 8, 4),
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));

                Label subLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["NormalLabelStyle"],
                    TextColor = (Color)Application.Current.Resources["Grey50"],
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(8, 0, 8, 4),
                };
                Grid.SetRow(subLabel, 1);
                Grid.SetColumn(subLabel, 0);
                subLabel.SetBinding(Label.TextProperty, new Binding("SubLabel"));

                // Value and units sit side by side, and the pair is centered across the card's
                // width.
                StackLayout valueRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(8),
                };
                Grid.SetRow(valueRow, 3);
                Grid.SetColumn(valueRow, 0);

                Label valueLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LargeLabelStyle"],
                    TextColor = (Color)Application.Current.Resources["Grey50"],
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));


                Label unitsLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LargeLabelStyle"],
                    TextColor = (Color)Application.Current.Resources["Grey50"],
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                unitsLabel.SetBinding(Label.TextProperty, new Binding("UnitsLabel"));


                valueRow.Children.Add(valueLabel);
                valueRow.Children.Add(unitsLabel);


                // Each child's row comes from the Grid.SetRow calls above, not from the order in
                // which it is added.
                cardGrid.Children.Add(nameLabel);
                cardGrid.Children.Add(subLabel);
                cardGrid.Children.Add(valueRow);

                vviewFrame.Content = cardGrid;

                // The rotation of 90 degrees applies to the whole card, frame included, and the
                // padding of 1 keeps a thin gap around the frame.
                var vcell = new ViewCell
                {
                    View = new ContentView
                    {
                        Content = vviewFrame,
                        Rotation = 90,
                        Padding = new Thickness(1),
                    }
                };


                // The order of adding sets the menu order, with Edit before Delete.
                vcell.ContextActions.Add(mi1);
                vcell.ContextActions.Add(mi2);

                return vcell;
            }
        }
    }
}
