/*
 * Builds the home page's whole view tree in code: a two-column grid inside a vertical scroll view
 * holds a project card, a "Select a Project" card, three colored tiles and a license warning bar.
 * Each piece comes from small static helpers that read colors, styles and tint values from the
 * application resource dictionary. Visibility, label text and tap commands are bound by path
 * against the page's binding context. The two project cards bind to the same "SetProjectVisible"
 * flag, the second through the "InverseBooleanConverter" resource.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace Ralvitra.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Every binding path here resolves against the page's BindingContext, so the view model it
        /// receives must expose these property and command names or the bindings stay empty.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Home";
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Icon = "homeTab";
                    break;
                case Device.Android:
                    Icon = "homeTab50.png";
                    break;
            }

            var content = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition()
                }
            };

            var projectFrame = CreateFrame("Blue400", new Thickness(8, 8, 8, 2), LayoutOptions.FillAndExpand, ShadowOnPlatform(true));
            projectFrame.MinimumHeightRequest = 80;
            projectFrame.SetBinding(VisualElement.IsVisibleProperty, "SetProjectVisible");
            AddTapCommand(projectFrame, "OpenProjectCommand");

            var projectGrid = CreateCardGrid();

            var nameLabel = CreateLabel("LargeLabelStyle", new Thickness(16, 24, 16, 0), LayoutOptions.Start, LayoutOptions.Start, true);
            nameLabel.SetBinding(Label.TextProperty, "UserProject.Name");
            projectGrid.Children.Add(nameLabel, 0, 0);

            var descriptionLabel = CreateLabel("SmallLabelStyle", new Thickness(16, 0, 16, 0), LayoutOptions.Start, LayoutOptions.Start, true);
            descriptionLabel.SetBinding(Label.TextProperty, "UserProject.Description");
            projectGrid.Children.Add(descriptionLabel, 0, 1);

            projectGrid.Children.Add(CreateProjectImage(), 1, 0);

            var countersGrid = new Grid
            {
                Margin = new Thickness(8),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            countersGrid.Children.Add(CreateCounter("session.svg", "UserProject.SessionCount"), 0, 0);
            countersGrid.Children.Add(CreateCounter("location.svg", "UserProject.LocationCount"), 1, 0);
            Grid.SetColumnSpan(countersGrid, 2);
            projectGrid.Children.Add(countersGrid, 0, 3);

            projectFrame.Content = projectGrid;
            Grid.SetColumnSpan(projectFrame, 2);
            content.Children.Add(projectFrame, 0, 0);

            var selectProjectFrame = CreateFrame("Blue400", new Thickness(8, 8, 8, 2), LayoutOptions.FillAndExpand, ShadowOnPlatform(true));
            selectProjectFrame.MinimumHeightRequest = 80;
            selectProjectFrame.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SetProjectVisible", converter: (IValueConverter)Resource("InverseBooleanConverter")));
            AddTapCommand(selectProjectFrame, "ChangeProjectCommand");

            var selectProjectGrid = CreateCardGrid();

            var selectLabel = CreateLabel("LargeLabelStyle", new Thickness(16, 0, 16, 0), LayoutOptions.StartAndExpand, LayoutOptions.CenterAndExpand, true);
            selectLabel.Text = "Select a Project";
            Grid.SetRowSpan(selectLabel, 3);
            selectProjectGrid.Children.Add(selectLabel, 0, 0);

            selectProjectGrid.Children.Add(CreateProjectImage(), 1, 0);

            selectProjectFrame.Content = selectProjectGrid;
            Grid.SetColumnSpan(selectProjectFrame, 2);
            content.Children.Add(selectProjectFrame, 0, 1);

            content.Children.Add(CreateTile("Green500", "map.svg", "Map", "OpenMapCommand", new Thickness(8, 0, 2, 2)), 0, 2);
            content.Children.Add(CreateTile("Red500", "settings.svg", "Settings", "OpenSettingsCommand", new Thickness(2, 0, 8, 2)), 1, 2);
            content.Children.Add(CreateTile("Grey500", "hardware.svg", "Hardware", "OpenHardwareCommand", new Thickness(8, 2, 2, 2)), 0, 3);

            var licenseFrame = CreateFrame("Orange500", new Thickness(8, 0, 8, 4), LayoutOptions.EndAndExpand, ShadowOnPlatform(false));
            licenseFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowLicenseWarning");
            AddTapCommand(licenseFrame, "ShowLicenseWarningInfoCommand");

            var warningLabel = CreateLabel("SmallLabelStyle", new Thickness(16), LayoutOptions.StartAndExpand, LayoutOptions.CenterAndExpand, true);
            warningLabel.Text = "License Warning";

            var dismissLabel = CreateLabel("SmallLabelStyle", new Thickness(16), LayoutOptions.EndAndExpand, LayoutOptions.CenterAndExpand, true);
            dismissLabel.Text = "Dismiss";
            AddTapCommand(dismissLabel, "DismissLicenseWarningCommand");

            licenseFrame.Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { warningLabel, dismissLabel }
            };
            Grid.SetColumnSpan(licenseFrame, 2);
            content.Children.Add(licenseFrame, 0, 4);

            Content = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = true,
                Content = content
            };
        }

        /// <summary>
        /// The ResourceDictionary indexer throws on a missing key, and callers cast the result
        /// directly, so a value of the wrong type fails at the cast.
        /// </summary>
        private static object Resource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Android always gets a shadow and other platforms get none, except WinPhone, which takes
        /// the caller's choice; the license bar passes false, so it is flat on WinPhone but still
        /// shadowed on Android.
        /// </summary>
        private static bool ShadowOnPlatform(bool onWinPhone)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return true;
                case "WinPhone":
                    return onWinPhone;
                default:
                    return false;
            }
        }

        /// <summary>
        /// On the three listed platforms the string converts implicitly to a file ImageSource;
        /// anywhere else the icon gets a null source and shows nothing.
        /// </summary>
        private static ImageSource PlatformImage(string file)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                case "WinPhone":
                    return file;
                default:
                    return null;
            }
        }

        private static void AddTapCommand(View view, string commandPath)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The binding is set on the recognizer, which resolves the command path against the
            // view's binding context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Border and background share one resource color so the frame reads as a solid block, and
        /// zero padding leaves spacing to the inner layout's margins.
        /// </summary>
        private static Frame CreateFrame(string colorKey, Thickness margin, LayoutOptions vertical, bool hasShadow)
        {
            return new Frame
            {
                Margin = margin,
                Padding = new Thickness(0),
                CornerRadius = 2f,
                BorderColor = (Color)Resource(colorKey),
                BackgroundColor = (Color)Resource(colorKey),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = vertical,
                HasShadow = hasShadow
            };
        }

        /// <summary>
        /// The star column takes the text and the auto column fits the image; the four auto rows
        /// let the project image span three of them while the counters sit in the fourth.
        /// </summary>
        private static Grid CreateCardGrid()
        {
            return new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
        }

        /// <summary>
        /// The margin is nullable so counters can keep the label's default margin, and truncation
        /// cuts overflowing text at the tail.
        /// </summary>
        private static Label CreateLabel(string styleKey, Thickness? margin, LayoutOptions horizontal, LayoutOptions vertical, bool truncate)
        {
            var label = new Label
            {
                TextColor = (Color)Resource("Grey50"),
                Style = (Style)Resource(styleKey),
                HorizontalOptions = horizontal,
                VerticalOptions = vertical
            };
            if (margin.HasValue)
                label.Margin = margin.Value;
            if (truncate)
                label.LineBreakMode = LineBreakMode.TailTruncation;
            return label;
        }

        private static SvgCachedImage CreateIcon(string file, double size)
        {
            var image = new SvgCachedImage
            {
                WidthRequest = size,
                HeightRequest = size,
                Source = PlatformImage(file)
            };
            // The tint paints every icon with the single resource color, whatever colors the SVG
            // itself contains.
            image.Transformations.Add(new TintTransformation
            {
                EnableSolidColor = true,
                HexColor = (string)Resource("HexStringGrey50")
            });
            return image;
        }

        private static SvgCachedImage CreateProjectImage()
        {
            var image = CreateIcon("project.svg", 80);
            image.Margin = new Thickness(16, 16, 16, 0);
            image.VerticalOptions = LayoutOptions.StartAndExpand;
            image.HorizontalOptions = LayoutOptions.EndAndExpand;
            // Spanning rows 0 to 2 keeps the 80-unit image beside the name and description without
            // pushing the counters row down.
            Grid.SetRowSpan(image, 3);
            return image;
        }

        private static StackLayout CreateCounter(string icon, string countPath)
        {
            var image = CreateIcon(icon, 24);
            image.Margin = new Thickness(8);
            image.VerticalOptions = LayoutOptions.Center;
            image.HorizontalOptions = LayoutOptions.StartAndExpand;

            // Counter labels pass no margin and no truncation, so the bound count is shown in
            // full.
            var label = CreateLabel("NormalLabelStyle", null, LayoutOptions.StartAndExpand, LayoutOptions.Center, false);
            label.SetBinding(Label.TextProperty, countPath);

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 4, 0),
                Children = { image, label }
            };
        }

        private static Frame CreateTile(string colorKey, string icon, string text, string commandPath, Thickness margin)
        {
            var frame = CreateFrame(colorKey, margin, LayoutOptions.FillAndExpand, ShadowOnPlatform(true));
            AddTapCommand(frame, commandPath);

            var image = CreateIcon(icon, 48);
            image.Margin = new Thickness(16, 16, 16, 0);
            image.VerticalOptions = LayoutOptions.StartAndExpand;
            image.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var label = CreateLabel("LargeLabelStyle", new Thickness(16, 0, 16, 16), LayoutOptions.CenterAndExpand, LayoutOptions.StartAndExpand, true);
            label.Text = text;

            // With no column definitions the grid has one column, so the icon and caption stack
            // vertically.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(label, 0, 1);

            frame.Content = grid;
            return frame;
        }
    }
}
