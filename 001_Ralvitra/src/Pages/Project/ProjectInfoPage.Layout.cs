/*
 * Builds the Project Summary page in code as a vertically scrolling grid of four white cards:
 * statistics with a sideways-scrolling aggregation list, a compaction chart, project info labels
 * and a satellite map. Controls are bound by path strings such as "Aggregations" or
 * "Project.Name", so all data comes from the page's BindingContext. Colors, styles and converters
 * are looked up by key in the application resources, and per-platform values are picked through
 * PlatformValue. PojectInfoMap is only set once InitializeComponent has run.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Ralvitra.ViewModels.Project;
using Microcharts;
using Microcharts.Forms;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project

{
    public partial class ProjectInfoPage : ContentPage, INavigationAware
    {
        // The page itself and its map, named as the generated XAML code would name them.
        private ProjectInfoPage PiPage;
        /// <summary>
        /// Null until InitializeComponent has built the locations card.
        /// </summary>
        private Xamarin.Forms.Maps.Map PojectInfoMap;

        /// <summary>
        /// The aggregation list is a ListView rotated 270 degrees so it scrolls sideways. It is
        /// placed 160 wide and parent-width tall, at x = W/2-80 and y = -W/2+80, so that after
        /// rotation about its centre it fills the top 160 rows. For example, with W = 400 it sits
        /// at (120, -120) and is 160 by 400; rotated, it covers 0..400 by 0..160.
        /// </summary>
        private void InitializeComponent()
        {
            PiPage = this;
            Title = "Project Summary";
            BackgroundColor = Resource<Color>("Grey50");
            Icon = PlatformValue<FileImageSource>("infoTab", "infoTab50.png");

            var createProjectItem = new ToolbarItem
            {
                Icon = PlatformValue<FileImageSource>("addProject", "addProject50.png")
            };
            createProjectItem.SetBinding(MenuItem.CommandProperty, "CreateProjectCommand");
            ToolbarItems.Add(createProjectItem);

            var mainGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition());
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Project statistics card
            var statisticsFrame = CreateCardFrame(new Thickness(8, 8, 8, 0), LayoutOptions.StartAndExpand);
            Grid.SetRow(statisticsFrame, 0);
            Grid.SetColumnSpan(statisticsFrame, 2);

            var statisticsGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statisticsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            statisticsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            statisticsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var statisticsTitle = CreateLabel("LargeLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(16, 0, 16, 0));
            statisticsTitle.Text = "Project Statistics";
            Grid.SetRow(statisticsTitle, 0);
            Grid.SetColumn(statisticsTitle, 0);
            statisticsGrid.Children.Add(statisticsTitle);

            var resetButton = CreateActionButton("Orange500", "ProjectAggregationsResetCommand", "reset.svg", new Thickness(4, 4, 2, 4));
            Grid.SetRow(resetButton, 0);
            Grid.SetColumn(resetButton, 1);
            statisticsGrid.Children.Add(resetButton);

            var addButton = CreateActionButton("Blue500", "ProjectAddAggregationCommand", "plus.svg", new Thickness(2, 4, 4, 4));
            Grid.SetRow(addButton, 0);
            Grid.SetColumn(addButton, 2);
            statisticsGrid.Children.Add(addButton);

            var statisticsDivider = new BoxView
            {
                Margin = new Thickness(0),
                HeightRequest = 1,
                BackgroundColor = Resource<Color>("Grey300"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(statisticsDivider, 1);
            Grid.SetColumn(statisticsDivider, 0);
            Grid.SetColumnSpan(statisticsDivider, 3);
            statisticsGrid.Children.Add(statisticsDivider);

            var aggregationsLayout = new RelativeLayout
            {
                HeightRequest = 160,
                Margin = new Thickness(0, 0, 2, 0)
            };
            Grid.SetColumn(aggregationsLayout, 0);
            Grid.SetColumnSpan(aggregationsLayout, 3);
            Grid.SetRow(aggregationsLayout, 2);

            var aggregationsList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Rotation = 270,
                RowHeight = 160,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent
            };
            aggregationsList.SetBinding(ListView.ItemsSourceProperty, "Aggregations", BindingMode.TwoWay);
            aggregationsList.ItemSelected += ListViewProjects_ItemSelected;
            aggregationsList.ItemTemplate = LoadDataTemplate();
            aggregationsLayout.Children.Add(aggregationsList,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 80),
                Constraint.RelativeToParent(parent => parent.Width * -0.5 + 80),
                Constraint.Constant(160),
                Constraint.RelativeToParent(parent => parent.Width));
            statisticsGrid.Children.Add(aggregationsLayout);

            var updatingIndicator = new ActivityIndicator
            {
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Resource<Color>("Blue500")
            };
            updatingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ProjectAggregationsUpdating");
            Grid.SetColumn(updatingIndicator, 0);
            Grid.SetColumnSpan(updatingIndicator, 3);
            Grid.SetRow(updatingIndicator, 2);
            statisticsGrid.Children.Add(updatingIndicator);

            statisticsFrame.Content = statisticsGrid;
            mainGrid.Children.Add(statisticsFrame);

            // Compaction locations card
            var compactionFrame = CreateCardFrame(new Thickness(8, 8, 8, 0), LayoutOptions.FillAndExpand);
            Grid.SetRow(compactionFrame, 1);
            Grid.SetColumn(compactionFrame, 0);
            Grid.SetColumnSpan(compactionFrame, 2);
            compactionFrame.SetBinding(IsVisibleProperty, "DisplayCompactionStatistics");

            var compactionGrid = new Grid();
            compactionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            compactionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            compactionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var compactionTitle = CreateLabel("LargeLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(16, 16, 16, 2));
            compactionTitle.Text = "Compaction Locations";
            Grid.SetRow(compactionTitle, 0);
            Grid.SetColumn(compactionTitle, 0);
            compactionGrid.Children.Add(compactionTitle);

            var compactionDivider = CreateDivider();
            Grid.SetRow(compactionDivider, 1);
            Grid.SetColumn(compactionDivider, 0);
            compactionGrid.Children.Add(compactionDivider);

            var compactionChart = new ChartView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 160
            };
            compactionChart.SetBinding(ChartView.ChartProperty, "CompactionChart");
            Grid.SetRow(compactionChart, 2);
            Grid.SetColumn(compactionChart, 0);
            compactionGrid.Children.Add(compactionChart);

            compactionFrame.Content = compactionGrid;
            mainGrid.Children.Add(compactionFrame);

            // Project info card
            var infoFrame = CreateCardFrame(new Thickness(8), LayoutOptions.FillAndExpand);
            Grid.SetRow(infoFrame, 2);
            Grid.SetColumn(infoFrame, 0);
            Grid.SetColumnSpan(infoFrame, 2);

            var infoGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var infoTitle = CreateLabel("LargeLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(16, 16, 16, 2));
            infoTitle.Text = "Project Info";
            Grid.SetRow(infoTitle, 0);
            Grid.SetColumn(infoTitle, 0);
            infoGrid.Children.Add(infoTitle);

            var infoDivider = CreateDivider();
            Grid.SetRow(infoDivider, 1);
            Grid.SetColumn(infoDivider, 0);
            Grid.SetColumnSpan(infoDivider, 2);
            infoGrid.Children.Add(infoDivider);

            var nameCaption = CreateLabel("SmallLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(8));
            nameCaption.Text = "Name";
            Grid.SetRow(nameCaption, 2);
            Grid.SetColumn(nameCaption, 0);
            infoGrid.Children.Add(nameCaption);

            var nameValue = new Label
            {
                Margin = new Thickness(8),
                TextColor = Resource<Color>("Grey500"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameValue.SetBinding(Label.TextProperty, "Project.Name");
            Grid.SetRow(nameValue, 2);
            Grid.SetColumn(nameValue, 1);
            infoGrid.Children.Add(nameValue);

            var descriptionCaption = CreateLabel("SmallLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(8));
            descriptionCaption.Text = "Description";
            Grid.SetRow(descriptionCaption, 3);
            Grid.SetColumn(descriptionCaption, 0);
            infoGrid.Children.Add(descriptionCaption);

            var descriptionValue = CreateLabel("SmallLabelStyle", "Grey500", LayoutOptions.EndAndExpand, new Thickness(8));
            descriptionValue.SetBinding(Label.TextProperty, "Project.Description");
            Grid.SetRow(descriptionValue, 3);
            Grid.SetColumn(descriptionValue, 1);
            infoGrid.Children.Add(descriptionValue);

            var startCaption = CreateLabel("SmallLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(8));
            startCaption.Text = "Project Start";
            Grid.SetRow(startCaption, 4);
            Grid.SetColumn(startCaption, 0);
            infoGrid.Children.Add(startCaption);

            var startValue = CreateLabel("SmallLabelStyle", "Grey500", LayoutOptions.EndAndExpand, new Thickness(8));
            startValue.SetBinding(Label.TextProperty, new Binding("Project.ProjectStart", converter: Resource<IValueConverter>("DateToStringConverter")));
            Grid.SetRow(startValue, 4);
            Grid.SetColumn(startValue, 1);
            infoGrid.Children.Add(startValue);

            var endCaption = CreateLabel("SmallLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(8, 8, 8, 16));
            endCaption.Text = "Project End";
            Grid.SetRow(endCaption, 5);
            Grid.SetColumn(endCaption, 0);
            infoGrid.Children.Add(endCaption);

            var endValue = CreateLabel("SmallLabelStyle", "Grey500", LayoutOptions.EndAndExpand, new Thickness(8, 8, 8, 16));
            endValue.SetBinding(Label.TextProperty, new Binding("Project.ProjectEnd", converter: Resource<IValueConverter>("DateToStringConverter")));
            Grid.SetRow(endValue, 5);
            Grid.SetColumn(endValue, 1);
            infoGrid.Children.Add(endValue);

            infoFrame.Content = infoGrid;
            mainGrid.Children.Add(infoFrame);

            // Locations card
            var locationsFrame = CreateCardFrame(new Thickness(8, 0, 8, 0), LayoutOptions.FillAndExpand);
            Grid.SetRow(locationsFrame, 3);
            Grid.SetColumn(locationsFrame, 0);
            Grid.SetColumnSpan(locationsFrame, 2);

            var locationsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            locationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            locationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            locationsGrid.RowDefinitions.Add(new RowDefinition());

            var locationsTitle = CreateLabel("LargeLabelStyle", "Grey900", LayoutOptions.StartAndExpand, new Thickness(16, 16, 16, 10));
            locationsTitle.Text = "Locations";
            Grid.SetRow(locationsTitle, 0);
            locationsGrid.Children.Add(locationsTitle);

            var locationsMap = new Xamarin.Forms.Maps.Map
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsShowingUser = true,
                MapType = Xamarin.Forms.Maps.MapType.Satellite,
                HeightRequest = PlatformValue(260d, 260d)
            };
            Grid.SetRow(locationsMap, 1);
            locationsGrid.Children.Add(locationsMap);
            PojectInfoMap = locationsMap;

            locationsFrame.Content = locationsGrid;
            mainGrid.Children.Add(locationsFrame);

            Content = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainGrid
            };
        }

        /// <summary>
        /// The cards differ only in margin and vertical options. iOS gets no shadow and a Grey300
        /// border, and Android gets a shadow and a white border.
        /// </summary>
        private Frame CreateCardFrame(Thickness margin, LayoutOptions verticalOptions)
        {
            return new Frame
            {
                Padding = 0,
                CornerRadius = 2,
                Margin = margin,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = verticalOptions,
                BackgroundColor = Resource<Color>("White"),
                HasShadow = PlatformValue(false, true),
                BorderColor = PlatformValue(Resource<Color>("Grey300"), Resource<Color>("White"))
            };
        }

        private Label CreateLabel(string styleKey, string colorKey, LayoutOptions horizontalOptions, Thickness margin)
        {
            return new Label
            {
                TextColor = Resource<Color>(colorKey),
                Style = Resource<Style>(styleKey),
                Margin = margin,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
        }

        private BoxView CreateDivider()
        {
            return new BoxView
            {
                Margin = new Thickness(0, 8, 0, 0),
                HeightRequest = 1,
                BackgroundColor = Resource<Color>("Grey300"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        /// <summary>
        /// Makes a coloured frame holding a 24-pixel SVG, tinted to the HexStringGrey50 colour.
        /// Tapping it runs the command found at commandPath on the binding context. EndAndExpand
        /// pushes it to the right of its cell.
        /// </summary>
        private StackLayout CreateActionButton(string colorKey, string commandPath, string imageFile, Thickness margin)
        {
            var tintTransformation = new TintTransformation
            {
                EnableSolidColor = true,
                HexColor = Resource<string>("HexStringGrey50")
            };

            var icon = new SvgCachedImage
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(12),
                Source = PlatformValue<ImageSource>(imageFile, imageFile)
            };
            icon.Transformations.Add(tintTransformation);

            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);

            var buttonFrame = new Frame
            {
                Padding = 0,
                BackgroundColor = Resource<Color>(colorKey),
                BorderColor = Resource<Color>(colorKey),
                HasShadow = PlatformValue(false, true),
                Content = icon
            };
            buttonFrame.GestureRecognizers.Add(tapGesture);

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = margin,
                Children = { buttonFrame }
            };
        }

        /// <summary>
        /// The cast throws if the stored resource is of another type.
        /// </summary>
        private static T Resource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// On any other platform this returns default(T), which gives null images and a map height
        /// of 0.
        /// </summary>
        private static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }

	}
}
