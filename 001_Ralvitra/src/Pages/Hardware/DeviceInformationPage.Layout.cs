/*
 * Builds the device information page in code: a vertical scroll view wrapping a four-row grid
 * whose first three rows hold a battery status card, a drop-count status card and an equipment
 * card of serial numbers with calibration and unpair buttons. Every value and action is a binding
 * path resolved against the page's binding context, so the view model must expose those properties
 * and commands. Colors, styles, converters and strings are fetched by key from the application
 * resources and cast directly, so a missing key or a wrong value type fails while the page is
 * being built.
 */
using FFImageLoading.Cache;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware {
    public partial class DeviceInformationPage : ContentPage {
        /// <summary>
        /// The equipment grid uses nine auto rows: 0 for the name and connecting spinner, 1 for the
        /// separator, 2 to 6 for serial numbers, 7 for calibration and 8 for unpair; the fourth row
        /// of the outer grid stays empty.
        /// </summary>
        void InitializeComponent() {
            Title = "Device Information";

            var content = new Grid { RowSpacing = 0 };
            for (int i = 0; i < 4; i++) {
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var batteryFrame = CreateStatusFrame("RefreshBatteryLevelCommand");
            batteryFrame.SetBinding(Frame.BorderColorProperty,
                new Binding("BatteryLevel", converter: (IValueConverter)GetResource("BatteryLevelToColorConverter")));
            batteryFrame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("BatteryLevel", converter: (IValueConverter)GetResource("BatteryLevelToColorConverter")));
            batteryFrame.Content = CreateStatusGrid("Battery level",
                new Binding("BatteryLevel",
                    converter: (IValueConverter)GetResource("DoubleValueFormatConverter"),
                    converterParameter: GetResource("PercentageFormatString")),
                "LoadingBatteryLevel");
            Place(content, batteryFrame, 0, 0);

            var dropFrame = CreateStatusFrame("RefreshDropCountCommand");
            dropFrame.BorderColor = (Color)GetResource("Blue500");
            dropFrame.BackgroundColor = (Color)GetResource("Blue500");
            dropFrame.Content = CreateStatusGrid("Drop Count", new Binding("DropCount"), "LoadingDropCount");
            Place(content, dropFrame, 1, 0);

            var equipmentFrame = new Frame {
                BackgroundColor = (Color)GetResource("White"),
                Margin = new Thickness(8, 8, 8, 0),
                CornerRadius = 2,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HasShadow = ForPlatform(false, true),
                BorderColor = ForPlatform((Color)GetResource("Grey300"), (Color)GetResource("White"))
            };

            var equipmentGrid = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            for (int i = 0; i < 9; i++) {
                equipmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            equipmentGrid.ColumnDefinitions.Add(new ColumnDefinition());
            equipmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var deviceName = new Label {
                TextColor = (Color)GetResource("Grey900"),
                Style = (Style)GetResource("LargeLabelStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(16, 16, 16, 2)
            };
            deviceName.SetBinding(Label.TextProperty, "Equipment.DeviceName");
            Place(equipmentGrid, deviceName, 0, 0);

            var connecting = new ActivityIndicator {
                WidthRequest = 24,
                Color = (Color)GetResource("Green500"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(16, 16, 16, 2),
                VerticalOptions = LayoutOptions.Center
            };
            connecting.SetBinding(ActivityIndicator.IsRunningProperty, "Connecting");
            connecting.SetBinding(VisualElement.IsVisibleProperty, "Connecting");
            Place(equipmentGrid, connecting, 0, 1);

            var separator = new BoxView {
                Margin = new Thickness(0, 8, 0, 0),
                HeightRequest = 1,
                BackgroundColor = (Color)GetResource("Grey300"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Place(equipmentGrid, separator, 1, 0, columnSpan: 2);

            var deviceSn = AddInfoRow(equipmentGrid, 2, "Device SN", new Thickness(16, 8, 8, 8),
                "Equipment.DeviceSn", new Thickness(16, 8, 8, 8));
            var counterTap = new TapGestureRecognizer();
            counterTap.SetBinding(TapGestureRecognizer.CommandProperty, "TappedCounterCommand");
            deviceSn.GestureRecognizers.Add(counterTap);

            AddInfoRow(equipmentGrid, 3, "LoadCell SN", new Thickness(16, 8, 8, 8),
                "Equipment.LoadCellSn", new Thickness(16, 8, 8, 8));
            AddInfoRow(equipmentGrid, 4, "Geophone 1 SN", new Thickness(16, 8, 8, 8),
                "Equipment.GeophoneOneSn", new Thickness(16, 8, 8, 8));
            AddInfoRow(equipmentGrid, 5, "Geophone 2 SN", new Thickness(16, 8, 8, 8),
                "Equipment.GeophoneTwoSn", new Thickness(16, 8, 8, 16));
            AddInfoRow(equipmentGrid, 6, "Geophone 3 SN", new Thickness(16, 0, 8, 8),
                "Equipment.GeophoneThreeSn", new Thickness(16, 0, 8, 16));

            var calibration = new Button {
                BackgroundColor = (Color)GetResource("Orange500"),
                TextColor = (Color)GetResource("Grey50"),
                Margin = new Thickness(8, 0, 8, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Calibration"
            };
            calibration.SetBinding(VisualElement.IsVisibleProperty, "ShowCalibration");
            calibration.SetBinding(Button.CommandProperty, "CalibrationPageCommand");
            Place(equipmentGrid, calibration, 7, 0, columnSpan: 2);

            var unpair = new Button {
                BackgroundColor = (Color)GetResource("Red500"),
                TextColor = (Color)GetResource("Grey50"),
                Margin = new Thickness(8, 0, 8, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Unpair Device"
            };
            unpair.SetBinding(Button.CommandProperty, "DeviceDeleteCommand");
            Place(equipmentGrid, unpair, 8, 0, columnSpan: 2);

            equipmentFrame.Content = equipmentGrid;
            Place(content, equipmentFrame, 2, 0);

            Content = new ScrollView {
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = true,
                Content = content
            };
        }

        /// <summary>
        /// The whole card is tappable, and a tap runs the command found at refreshCommandPath, such
        /// as RefreshBatteryLevelCommand.
        /// </summary>
        static Frame CreateStatusFrame(string refreshCommandPath) {
            var frame = new Frame {
                Margin = new Thickness(8, 8, 8, 4),
                Padding = new Thickness(0),
                CornerRadius = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = ForPlatform(false, true)
            };
            var refresh = new TapGestureRecognizer();
            refresh.SetBinding(TapGestureRecognizer.CommandProperty, refreshCommandPath);
            frame.GestureRecognizers.Add(refresh);
            return frame;
        }

        /// <summary>
        /// Caption sits above value in column 0, while column 1 holds the divider and info icon
        /// across both rows.
        /// </summary>
        static Grid CreateStatusGrid(string caption, Binding valueBinding, string loadingPath) {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var captionLabel = new Label {
                Text = caption,
                TextColor = (Color)GetResource("Grey50"),
                Margin = new Thickness(16, 16, 16, 4),
                Style = (Style)GetResource("LargeLabelStyle"),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Place(grid, captionLabel, 0, 0);

            var valueLabel = new Label {
                Style = (Style)GetResource("MenuOptionLabelStyleM"),
                TextColor = (Color)GetResource("Grey50"),
                Margin = new Thickness(16, 4, 16, 16),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            valueLabel.SetBinding(Label.TextProperty, valueBinding);
            Place(grid, valueLabel, 1, 0);

            var divider = new BoxView {
                Margin = new Thickness(0, 1, 0, 1),
                WidthRequest = 1,
                BackgroundColor = (Color)GetResource("Grey50"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The divider shares its cell with the info icon; StartAndExpand pins it to the left
            // edge of that column.
            Place(grid, divider, 0, 1, rowSpan: 2);

            var loading = new ActivityIndicator {
                Margin = new Thickness(16),
                Color = (Color)GetResource("White"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Visibility and running state follow the same flag, so the spinner shows and spins
            // only while loading.
            loading.SetBinding(VisualElement.IsVisibleProperty, loadingPath);
            loading.SetBinding(ActivityIndicator.IsRunningProperty, loadingPath);
            // Spanning two rows and two columns lets the spinner overlay the whole card.
            Place(grid, loading, 0, 0, 2, 2);

            // Both platform arguments are the same file, so only platforms other than iOS and
            // Android get a null source.
            var info = new SvgCachedImage {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(16, 16, 16, 16),
                Source = ForPlatform(ImageSource.FromFile("info.svg"), ImageSource.FromFile("info.svg"))
            };
            // The tint color comes from a resource that must be a hex string, not a Color.
            info.Transformations.Add(new TintTransformation {
                EnableSolidColor = true,
                HexColor = (string)GetResource("HexStringGrey50")
            });
            var infoTap = new TapGestureRecognizer();
            // Every status card binds this same command path, regardless of caption.
            infoTap.SetBinding(TapGestureRecognizer.CommandProperty, "EmoduliInfoTapped");
            info.GestureRecognizers.Add(infoTap);
            Place(grid, info, 0, 1, rowSpan: 2);

            return grid;
        }

        /// <summary>
        /// The value label is returned so a caller can attach gestures, as the Device SN row does
        /// with TappedCounterCommand.
        /// </summary>
        static Label AddInfoRow(Grid grid, int row, string caption, Thickness captionMargin, string valuePath, Thickness valueMargin) {
            var captionLabel = CreateInfoLabel(captionMargin, LayoutOptions.StartAndExpand);
            captionLabel.Text = caption;
            Place(grid, captionLabel, row, 0);

            var valueLabel = CreateInfoLabel(valueMargin, LayoutOptions.EndAndExpand);
            valueLabel.SetBinding(Label.TextProperty, valuePath);
            Place(grid, valueLabel, row, 1);
            return valueLabel;
        }

        static Label CreateInfoLabel(Thickness margin, LayoutOptions horizontalOptions) {
            return new Label {
                Margin = margin,
                TextColor = (Color)GetResource("Grey900"),
                Style = (Style)GetResource("SmallLabelStyle"),
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
        }

        /// <summary>
        /// All four attached properties are set on each call, so omitted spans reset to 1.
        /// </summary>
        static void Place(Grid grid, View view, int row, int column, int rowSpan = 1, int columnSpan = 1) {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Platforms other than iOS and Android get default(T): false for HasShadow, the default
        /// Color, or null for image sources.
        /// </summary>
        static T ForPlatform<T>(T iOS, T android) {
            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }

        static object GetResource(string key) {
            return Application.Current.Resources[key];
        }
    }
}
