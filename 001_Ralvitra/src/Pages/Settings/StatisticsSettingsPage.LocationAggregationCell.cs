/*
 * Builds in code the list cell that shows one location aggregation on the statistics settings
 * page. Each cell is a colored card showing the item's Label, SubLabel, Value and UnitsLabel, with
 * Edit and Delete context actions. The actions run commands taken from the page's BindingContext
 * and pass the row's own item as the parameter, so each row calls page-level commands on its own
 * data. Colors and styles are looked up in the page's resources first, then in the application's.
 */
using Xamarin.Forms;

namespace Ralvitra.Pages.Settings
{
	public partial class StatisticsSettingsPage : Xamarin.Forms.ContentPage {
		private ViewCell CreateLocationAggregationCell() {
			var cell = new ViewCell ();

			var editItem = new MenuItem ();
			// The command binding uses the page as its source because the cell's BindingContext is
			// the row item, not the page's view model.
			editItem.SetBinding (MenuItem.CommandProperty, new Binding ("BindingContext.LocationAggregationEditCommand", source: this));
			// Path "." passes the whole bound row item to the command, so the handler knows which
			// aggregation to edit.
			editItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));
			editItem.Text = "Edit";
			cell.ContextActions.Add (editItem);

			var deleteItem = new MenuItem ();
			deleteItem.SetBinding (MenuItem.CommandProperty, new Binding ("BindingContext.LocationAggregationDeleteCommand", source: this));
			deleteItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));
			deleteItem.Text = "Delete";
			// Marks Delete as destructive, which platforms that support it show with warning
			// styling.
			deleteItem.IsDestructive = true;
			cell.ContextActions.Add (deleteItem);

			var circle = new ContentView ();
			circle.Rotation = 90d;
			circle.Padding = new Thickness (1.0);

			var labelFrame = new Frame ();
			// Both background and border are bound to the item's Color, so the frame appears as
			// one solid block of that color.
			labelFrame.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("Color"));
			labelFrame.SetBinding (Frame.BorderColorProperty, new Binding ("Color"));
			labelFrame.Margin = new Thickness (4.0, 4.0, 0.0, 4.0);
			labelFrame.Padding = new Thickness (0.0);
			// The frame gets a shadow only on Android.
			labelFrame.HasShadow = Device.RuntimePlatform == Device.Android;

			var grid = new Grid ();
			grid.VerticalOptions = LayoutOptions.FillAndExpand;
			grid.HorizontalOptions = LayoutOptions.FillAndExpand;
			grid.RowSpacing = 0.0;
			// Rows 0, 1 and 3 size to their content and row 2 takes the remaining height. This
			// pushes the value row to the bottom of the card.
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition ());
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var nameLabel = new Label ();
			nameLabel.SetBinding (Label.TextProperty, new Binding ("Label"));
			nameLabel.TextColor = (Color)FindTemplateResource ("Grey50");
			nameLabel.Style = (Style)FindTemplateResource ("LargeLabelStyle");
			Grid.SetRow (nameLabel, 0);
			Grid.SetColumn (nameLabel, 0);
			nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			nameLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
			nameLabel.Margin = new Thickness (8.0, 8.0, 8.0, 4.0);
			grid.Children.Add (nameLabel);

			var tagsLabel = new Label ();
			tagsLabel.SetBinding (Label.TextProperty, new Binding ("SubLabel"));
			tagsLabel.TextColor = (Color)FindTemplateResource ("Grey50");
			tagsLabel.Style = (Style)FindTemplateResource ("NormalLabelStyle");
			Grid.SetRow (tagsLabel, 1);
			Grid.SetColumn (tagsLabel, 0);
			tagsLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			tagsLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			tagsLabel.LineBreakMode = LineBreakMode.TailTruncation;
			tagsLabel.Margin = new Thickness (8.0, 0.0, 8.0, 4.0);
			grid.Children.Add (tagsLabel);

			// Places the value and its units side by side, centered in the last row.
			var stackLayout = new StackLayout ();
			stackLayout.Orientation = StackOrientation.Horizontal;
			Grid.SetRow (stackLayout, 3);
			Grid.SetColumn (stackLayout, 0);
			stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
			stackLayout.VerticalOptions = LayoutOptions.EndAndExpand;
			stackLayout.Margin = new Thickness (8.0);

			var amountLabel = new Label ();
			amountLabel.SetBinding (Label.TextProperty, new Binding ("Value"));
			amountLabel.TextColor = (Color)FindTemplateResource ("Grey50");
			amountLabel.Style = (Style)FindTemplateResource ("LargeLabelStyle");
			amountLabel.LineBreakMode = LineBreakMode.TailTruncation;
			stackLayout.Children.Add (amountLabel);

			var unitsLabel = new Label ();
			unitsLabel.SetBinding (Label.TextProperty, new Binding ("UnitsLabel"));
			unitsLabel.TextColor = (Color)FindTemplateResource ("Grey50");
			unitsLabel.Style = (Style)FindTemplateResource ("LargeLabelStyle");
			unitsLabel.LineBreakMode = LineBreakMode.TailTruncation;
			stackLayout.Children.Add (unitsLabel);

			grid.Children.Add (stackLayout);
			labelFrame.Content = grid;
			circle.Content = labelFrame;
			cell.View = circle;
			return cell;
		}

		/// <summary>
		/// Page-level entries override application entries with the same key. Callers cast the
		/// result, so a resource of the wrong type fails at that cast.
		/// </summary>
		private object FindTemplateResource (string key) {
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
