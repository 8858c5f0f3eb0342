/*
 * Builds the row template for a list of aggregation items, where each row is a colored card with
 * Edit and Delete context actions. The template delegate runs once per cell, so every cell gets
 * its own menu items and views. The card's labels and colors bind to the item, while the two
 * commands bind through PiPage's BindingContext. The item itself is passed as the command
 * parameter.
 */
using Ralvitra.Model;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
    public partial class ProjectInfoPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Expression-bodied factory: each call returns a new DataTemplate wrapping the
        /// cell-building lambda below.
        /// </summary>
        DataTemplate LoadDataTemplate() =>
            new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var menuItem = new MenuItem()
                {
                    Text = "Edit"
                };
                // The command is resolved from PiPage's BindingContext rather than from the cell's
                // own BindingContext, since the cell's BindingContext is the list item.
                menuItem.SetBinding(MenuItem.CommandProperty, new Binding { Source = this?.PiPage, Path = "BindingContext.ProjectAggregationEditCommand" });

                // Path "." binds to the cell's BindingContext, so the Edit command receives the
                // whole item as its parameter.
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding { Path = "." });
                viewCell.ContextActions.Add(menuItem);

                var deleteMenuItem = new MenuItem()
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                // Delete follows the same pattern as Edit, but uses the delete command path;
                // IsDestructive marks it as a destructive action.
                deleteMenuItem.SetBinding(MenuItem.CommandProperty, new Binding { Source = this?.PiPage, Path = "BindingContext.ProjectAggregationDeleteCommand" });

                deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding { Path = "." });
                viewCell.ContextActions.Add(deleteMenuItem);

                // Rotation 90 turns the entire card, frame and labels included, a quarter turn;
                // the 1-unit padding surrounds the frame inside it.
                var cv = new ContentView()
                {
                    Rotation = 90,
                    Padding = new Thickness(1)
                };
                // Margin of 4 on the left, top and bottom, with none on the right.
                var fr = new Frame()
                {
                    Margin = new Thickness(4, 4, 0, 4),
                    Padding = new Thickness(0),
                };
                // The background and border both bind to the item's Color, so the frame shows as
                // one solid color block.
                fr.SetBinding(Frame.BackgroundColorProperty, new Binding { Path = "Color" });
                fr.SetBinding(Frame.BorderColorProperty, new Binding { Path = "Color" });
                // Shadow is enabled on Android only; on iOS the frame stays flat.
                fr.HasShadow = new OnPlatform<bool>()
                {
                    iOS = false,
                    Android = true
                };

                var cardGrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                };
                // Rows 0, 1 and 3 size to their content; row 2 keeps the default star height.
                cardGrid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                cardGrid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                // No child is placed in row 2, so this star row absorbs the leftover height and
                // pushes the value row to the bottom of the card.
                cardGrid.RowDefinitions.Add(new RowDefinition());
                cardGrid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                // The title label sits in row 0 and truncates at the tail when the text is too
                // long; the color and style come from the application's resource dictionary.
                var l = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                l.SetValue(Grid.RowProperty, 0);
                l.SetValue(Grid.ColumnProperty, 0);
                l.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                l.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                l.SetValue(Grid.MarginProperty, new Thickness(8, 8, 8, 4));
                l.SetBinding(Label.TextProperty, new Binding { Path = "Label" });
                cardGrid.Children.Add(l);

                // The sub label sits in row 1 with no top margin, so it sits directly under the
                // title.
                var subLabel = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["NormalLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                subLabel.SetValue(Grid.RowProperty, 1);
                subLabel.SetValue(Grid.ColumnProperty, 0);
                subLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                subLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                subLabel.SetValue(Grid.MarginProperty, new Thickness(8, 0, 8, 4));
                subLabel.SetBinding(Label.TextProperty, new Binding { Path = "SubLabel" });
                cardGrid.Children.Add(subLabel);

                // The horizontal stack in row 3 places the value and its units side by side,
                // centered and aligned to the bottom.
                var valueRow = new StackLayout() { Orientation = StackOrientation.Horizontal };
                valueRow.SetValue(Grid.RowProperty, 3);
                valueRow.SetValue(Grid.ColumnProperty, 0);
                valueRow.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                valueRow.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
                valueRow.SetValue(Grid.MarginProperty, new Thickness(8));
                var valueLabel = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                valueLabel.SetBinding(Label.TextProperty, new Binding { Path = "Value" });
                valueRow.Children.Add(valueLabel);
                var unitsLabel = new Label() { TextColor = (Color)Application.Current.Resources["Grey50"], Style = (Style)Application.Current.Resources["LargeLabelStyle"], LineBreakMode = LineBreakMode.TailTruncation };
                unitsLabel.SetBinding(Label.TextProperty, new Binding { Path = "UnitsLabel" });
                valueRow.Children.Add(unitsLabel);

                cardGrid.Children.Add(valueRow);

                fr.Content = cardGrid;
                cv.Content = fr;
                // The rotated ContentView is the cell's root view, with the frame and the grid
                // nested inside it.
                viewCell.View = cv;

                return viewCell;

            });
    }

}
