/*
 * Builds the statistics page in code as three matching cards for project, session and location
 * aggregations.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvitra.Pages.Settings
{
	public partial class StatisticsSettingsPage : ContentPage
	{
		// The page itself, named as the generated XAML code would name it.
		private ContentPage SSettingsPage;

		/// <summary>
		/// Each ListView is rotated 270 degrees and shifted by half the parent width minus 80, so
		/// it fills its 160-high strip and scrolls sideways.
		/// </summary>
		private void InitializeComponent()
		{
			var nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);
			((INameScope)nameScope).RegisterName("SSettingsPage", this);
			if (StyleId == null)
				StyleId = "SSettingsPage";
			SSettingsPage = this;

			Title = "Statistics Settings";

			var scrollView = new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				BackgroundColor = (Color)Application.Current.Resources["Grey50"]
			};

			var rootGrid = new Grid { RowSpacing = 0 };
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition());

			// Project statistics
			var projectFrame = new Frame
			{
				Padding = new Thickness(0),
				CornerRadius = 2f,
				Margin = new Thickness(8, 8, 8, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["White"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true },
				BorderColor = new OnPlatform<Color>
				{
					iOS = (Color)Application.Current.Resources["Grey300"],
					Android = (Color)Application.Current.Resources["White"]
				}
			};
			Grid.SetRow(projectFrame, 0);

			var projectGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			projectGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			projectGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			projectGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			projectGrid.ColumnDefinitions.Add(new ColumnDefinition());
			projectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			projectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var projectTitleLabel = new Label
			{
				Text = "Project Statistics",
				TextColor = (Color)Application.Current.Resources["Grey700"],
				Style = (Style)Application.Current.Resources["LargeLabelStyle"],
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(16, 0, 16, 0)
			};
			Grid.SetRow(projectTitleLabel, 0);
			Grid.SetColumn(projectTitleLabel, 0);
			projectGrid.Children.Add(projectTitleLabel);

			var projectResetFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(4, 4, 2, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Orange500"],
				BorderColor = (Color)Application.Current.Resources["Orange500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(projectResetFrame, 0);
			Grid.SetColumn(projectResetFrame, 1);
			var projectResetTap = new TapGestureRecognizer();
			projectResetTap.SetBinding(TapGestureRecognizer.CommandProperty, "ProjectAggregationsResetCommand");
			projectResetFrame.GestureRecognizers.Add(projectResetTap);
			var projectResetImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "reset.svg", iOS = "reset.svg" }
			};
			projectResetImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			projectResetFrame.Content = projectResetImage;
			projectGrid.Children.Add(projectResetFrame);

			var projectAddFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(2, 4, 4, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Blue500"],
				BorderColor = (Color)Application.Current.Resources["Blue500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(projectAddFrame, 0);
			Grid.SetColumn(projectAddFrame, 2);
			var projectAddTap = new TapGestureRecognizer();
			projectAddTap.SetBinding(TapGestureRecognizer.CommandProperty, "ProjectAddAggregationCommand");
			projectAddFrame.GestureRecognizers.Add(projectAddTap);
			var projectAddImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "plus.svg", iOS = "plus.svg" }
			};
			projectAddImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			projectAddFrame.Content = projectAddImage;
			projectGrid.Children.Add(projectAddFrame);

			var projectSeparator = new BoxView
			{
				Margin = new Thickness(0),
				HeightRequest = 1,
				BackgroundColor = (Color)Application.Current.Resources["Grey300"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(projectSeparator, 1);
			Grid.SetColumn(projectSeparator, 0);
			Grid.SetColumnSpan(projectSeparator, 3);
			projectGrid.Children.Add(projectSeparator);

			var projectLayout = new RelativeLayout
			{
				HeightRequest = 160,
				Margin = new Thickness(0, 0, 2, 0)
			};
			Grid.SetColumn(projectLayout, 0);
			Grid.SetColumnSpan(projectLayout, 3);
			Grid.SetRow(projectLayout, 2);
			var projectListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				Rotation = 270,
				RowHeight = 160,
				SeparatorVisibility = SeparatorVisibility.None,
				BackgroundColor = Color.Transparent
			};
			projectListView.SetBinding(ListView.ItemsSourceProperty, "ProjectDefaultAggregations", BindingMode.OneWay);
			projectListView.ItemSelected += ListViewProjects_ItemSelected;
			var projectTemplate = new DataTemplate();
			((IDataTemplate)projectTemplate).LoadTemplate = CreateProjectAggregationCell;
			projectListView.ItemTemplate = projectTemplate;
			projectLayout.Children.Add(projectListView,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 80),
				Constraint.RelativeToParent(parent => parent.Width * -0.5 + 80),
				Constraint.Constant(160),
				Constraint.RelativeToParent(parent => parent.Width));
			projectGrid.Children.Add(projectLayout);

			var projectActivityIndicator = new ActivityIndicator
			{
				WidthRequest = 40,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Color = (Color)Application.Current.Resources["Blue500"]
			};
			Grid.SetColumn(projectActivityIndicator, 0);
			Grid.SetColumnSpan(projectActivityIndicator, 3);
			Grid.SetRow(projectActivityIndicator, 2);
			projectActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ProjectAggregationsUpdating");
			projectGrid.Children.Add(projectActivityIndicator);

			projectFrame.Content = projectGrid;
			rootGrid.Children.Add(projectFrame);

			// Session statistics
			var sessionFrame = new Frame
			{
				Padding = new Thickness(0),
				CornerRadius = 2f,
				Margin = new Thickness(8, 8, 8, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["White"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true },
				BorderColor = new OnPlatform<Color>
				{
					iOS = (Color)Application.Current.Resources["Grey300"],
					Android = (Color)Application.Current.Resources["White"]
				}
			};
			Grid.SetRow(sessionFrame, 1);

			var sessionGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			sessionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			sessionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			sessionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			sessionGrid.ColumnDefinitions.Add(new ColumnDefinition());
			sessionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			sessionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var sessionTitleLabel = new Label
			{
				Text = "Session Statistics",
				TextColor = (Color)Application.Current.Resources["Grey700"],
				Style = (Style)Application.Current.Resources["LargeLabelStyle"],
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(16, 0, 16, 0)
			};
			Grid.SetRow(sessionTitleLabel, 0);
			Grid.SetColumn(sessionTitleLabel, 0);
			sessionGrid.Children.Add(sessionTitleLabel);

			var sessionResetFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(4, 4, 2, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Orange500"],
				BorderColor = (Color)Application.Current.Resources["Orange500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(sessionResetFrame, 0);
			Grid.SetColumn(sessionResetFrame, 1);
			var sessionResetTap = new TapGestureRecognizer();
			sessionResetTap.SetBinding(TapGestureRecognizer.CommandProperty, "SessionAggregationResetCommand");
			sessionResetFrame.GestureRecognizers.Add(sessionResetTap);
			var sessionResetImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "reset.svg", iOS = "reset.svg" }
			};
			sessionResetImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			sessionResetFrame.Content = sessionResetImage;
			sessionGrid.Children.Add(sessionResetFrame);

			var sessionAddFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(2, 4, 4, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Blue500"],
				BorderColor = (Color)Application.Current.Resources["Blue500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(sessionAddFrame, 0);
			Grid.SetColumn(sessionAddFrame, 2);
			var sessionAddTap = new TapGestureRecognizer();
			sessionAddTap.SetBinding(TapGestureRecognizer.CommandProperty, "SessionAddAggregationCommand");
			sessionAddFrame.GestureRecognizers.Add(sessionAddTap);
			var sessionAddImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "plus.svg", iOS = "plus.svg" }
			};
			sessionAddImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			sessionAddFrame.Content = sessionAddImage;
			sessionGrid.Children.Add(sessionAddFrame);

			var sessionSeparator = new BoxView
			{
				Margin = new Thickness(0),
				HeightRequest = 1,
				BackgroundColor = (Color)Application.Current.Resources["Grey300"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(sessionSeparator, 1);
			Grid.SetColumn(sessionSeparator, 0);
			Grid.SetColumnSpan(sessionSeparator, 3);
			sessionGrid.Children.Add(sessionSeparator);

			var sessionLayout = new RelativeLayout
			{
				HeightRequest = 160,
				Margin = new Thickness(0, 0, 2, 0)
			};
			Grid.SetColumn(sessionLayout, 0);
			Grid.SetColumnSpan(sessionLayout, 3);
			Grid.SetRow(sessionLayout, 2);
			var sessionListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				Rotation = 270,
				RowHeight = 160,
				SeparatorVisibility = SeparatorVisibility.None,
				BackgroundColor = Color.Transparent
			};
			sessionListView.SetBinding(ListView.ItemsSourceProperty, "SessionDefaultAggregations", BindingMode.OneWay);
			sessionListView.ItemSelected += ListViewProjects_ItemSelected;
			var sessionTemplate = new DataTemplate();
			((IDataTemplate)sessionTemplate).LoadTemplate = CreateSessionAggregationCell;
			sessionListView.ItemTemplate = sessionTemplate;
			sessionLayout.Children.Add(sessionListView,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 80),
				Constraint.RelativeToParent(parent => parent.Width * -0.5 + 80),
				Constraint.Constant(160),
				Constraint.RelativeToParent(parent => parent.Width));
			sessionGrid.Children.Add(sessionLayout);

			var sessionActivityIndicator = new ActivityIndicator
			{
				WidthRequest = 40,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Color = (Color)Application.Current.Resources["Blue500"]
			};
			Grid.SetColumn(sessionActivityIndicator, 0);
			Grid.SetColumnSpan(sessionActivityIndicator, 3);
			Grid.SetRow(sessionActivityIndicator, 2);
			sessionActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SessionAggregationsUpdating");
			sessionGrid.Children.Add(sessionActivityIndicator);

			sessionFrame.Content = sessionGrid;
			rootGrid.Children.Add(sessionFrame);

			// Location statistics
			var locationFrame = new Frame
			{
				Padding = new Thickness(0),
				CornerRadius = 2f,
				Margin = new Thickness(8, 8, 8, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["White"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true },
				BorderColor = new OnPlatform<Color>
				{
					iOS = (Color)Application.Current.Resources["Grey300"],
					Android = (Color)Application.Current.Resources["White"]
				}
			};
			Grid.SetRow(locationFrame, 2);

			var locationGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			locationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			locationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			locationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			locationGrid.ColumnDefinitions.Add(new ColumnDefinition());
			locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var locationTitleLabel = new Label
			{
				Text = "Location Statistics",
				TextColor = (Color)Application.Current.Resources["Grey700"],
				Style = (Style)Application.Current.Resources["LargeLabelStyle"],
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(16, 0, 16, 0)
			};
			Grid.SetRow(locationTitleLabel, 0);
			Grid.SetColumn(locationTitleLabel, 0);
			locationGrid.Children.Add(locationTitleLabel);

			var locationResetFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(4, 4, 2, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Orange500"],
				BorderColor = (Color)Application.Current.Resources["Orange500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(locationResetFrame, 0);
			Grid.SetColumn(locationResetFrame, 1);
			var locationResetTap = new TapGestureRecognizer();
			locationResetTap.SetBinding(TapGestureRecognizer.CommandProperty, "LocationAggregationResetCommand");
			locationResetFrame.GestureRecognizers.Add(locationResetTap);
			var locationResetImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "reset.svg", iOS = "reset.svg" }
			};
			locationResetImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			locationResetFrame.Content = locationResetImage;
			locationGrid.Children.Add(locationResetFrame);

			var locationAddFrame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(2, 4, 4, 4),
				Padding = new Thickness(0),
				BackgroundColor = (Color)Application.Current.Resources["Blue500"],
				BorderColor = (Color)Application.Current.Resources["Blue500"],
				HasShadow = new OnPlatform<bool> { iOS = false, Android = true }
			};
			Grid.SetRow(locationAddFrame, 0);
			Grid.SetColumn(locationAddFrame, 2);
			var locationAddTap = new TapGestureRecognizer();
			locationAddTap.SetBinding(TapGestureRecognizer.CommandProperty, "LocationAddAggregationCommand");
			locationAddFrame.GestureRecognizers.Add(locationAddTap);
			var locationAddImage = new SvgCachedImage
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(12),
				Source = new OnPlatform<ImageSource> { Android = "plus.svg", iOS = "plus.svg" }
			};
			locationAddImage.Transformations.Add(new TintTransformation
			{
				EnableSolidColor = true,
				HexColor = (string)Application.Current.Resources["HexStringGrey50"]
			});
			locationAddFrame.Content = locationAddImage;
			locationGrid.Children.Add(locationAddFrame);

			var locationSeparator = new BoxView
			{
				Margin = new Thickness(0),
				HeightRequest = 1,
				BackgroundColor = (Color)Application.Current.Resources["Grey300"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(locationSeparator, 1);
			Grid.SetColumn(locationSeparator, 0);
			Grid.SetColumnSpan(locationSeparator, 3);
			locationGrid.Children.Add(locationSeparator);

			var locationLayout = new RelativeLayout
			{
				HeightRequest = 160,
				Margin = new Thickness(0, 0, 2, 0)
			};
			Grid.SetColumn(locationLayout, 0);
			Grid.SetColumnSpan(locationLayout, 3);
			Grid.SetRow(locationLayout, 2);
			var locationListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				Rotation = 270,
				RowHeight = 160,
				SeparatorVisibility = SeparatorVisibility.None,
				BackgroundColor = Color.Transparent
			};
			locationListView.SetBinding(ListView.ItemsSourceProperty, "LocationDefaultAggregations", BindingMode.OneWay);
			locationListView.ItemSelected += ListViewProjects_ItemSelected;
			var locationTemplate = new DataTemplate();
			((IDataTemplate)locationTemplate).LoadTemplate = CreateLocationAggregationCell;
			locationListView.ItemTemplate = locationTemplate;
			locationLayout.Children.Add(locationListView,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 80),
				Constraint.RelativeToParent(parent => parent.Width * -0.5 + 80),
				Constraint.Constant(160),
				Constraint.RelativeToParent(parent => parent.Width));
			locationGrid.Children.Add(locationLayout);

			var locationActivityIndicator = new ActivityIndicator
			{
				WidthRequest = 40,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Color = (Color)Application.Current.Resources["Blue500"]
			};
			Grid.SetColumn(locationActivityIndicator, 0);
			Grid.SetColumnSpan(locationActivityIndicator, 3);
			Grid.SetRow(locationActivityIndicator, 2);
			locationActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "LocationAggregationsUpdating");
			locationGrid.Children.Add(locationActivityIndicator);

			locationFrame.Content = locationGrid;
			rootGrid.Children.Add(locationFrame);

			scrollView.Content = rootGrid;
			Content = scrollView;
		}
	}
}
