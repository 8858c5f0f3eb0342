/*
 * Builds the cell template for the session page's aggregation entries and the two helpers it
 * relies on. The cell holds a quarter-turned frame whose background and border colors bind to each
 * item's Color, with labels bound to Label, SubLabel, Value and UnitsLabel. Bind attaches each
 * binding inline, and FindResource supplies the colors and label styles.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;

namespace Ralvitra.Pages.Session
{
    public partial class SessionInfoPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Each call builds a fresh cell tree, so it can serve as a per-item template; it is
        /// returned as object.
        /// </summary>
        object LoadDataTemplate()
        {
            // The grid's third row is star-sized and holds no child, so it takes the leftover
            // height and pushes the value and units row to the bottom. The Edit and Delete actions
            // bind their commands through the page's own BindingContext, with the page as source,
            // and pass the whole item via the "." path.
            return new ViewCell { 
                View = new ContentView { 
                    Rotation = 90.0, 
                    Padding = 1.0,
                    Content = Bind(Bind(new Frame{
                        Margin = new Thickness(4, 4, 0, 4),
                        Padding = new Thickness(0),
                        HasShadow = new OnPlatform<bool>{ iOS = false, Android = true},

                        Content = new Grid()
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowSpacing = 0,

                            RowDefinitions =
                            {
                                new RowDefinition{ Height = GridLength.Auto },
                                new RowDefinition{ Height = GridLength.Auto },
                                new RowDefinition(),
                                new RowDefinition{ Height = GridLength.Auto },
                            },

                            Children =
                            {
                                { Bind(new Label{TextColor = (Color)FindResource("Grey50"), Style = (Style)FindResource("LargeLabelStyle"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, LineBreakMode = LineBreakMode.TailTruncation, Margin = new Thickness(8,8,8,4)}, Label.TextProperty, "Label"), 0, 0 },
                                { Bind(new Label{TextColor = (Color)FindResource("Grey50"), Style = (Style)FindResource("NormalLabelStyle"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, LineBreakMode = LineBreakMode.TailTruncation, Margin = new Thickness(8,0,8,4)}, Label.TextProperty, "SubLabel"), 0, 1 },

                                { new StackLayout{Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand,Margin = new Thickness(8),
                                    Children =
                                    {
                                        Bind(new Label{TextColor = (Color)FindResource("Grey50"), Style = (Style)FindResource("LargeLabelStyle"), LineBreakMode = LineBreakMode.TailTruncation}, Label.TextProperty, "Value"),
                                        Bind(new Label{TextColor = (Color)FindResource("Grey50"), Style = (Style)FindResource("LargeLabelStyle"), LineBreakMode = LineBreakMode.TailTruncation}, Label.TextProperty, "UnitsLabel")
                                    }
                                }, 0, 3 }
                            }
                        }
                    }, VisualElement.BackgroundColorProperty, "Color"), Frame.BorderColorProperty, "Color")
                },
                ContextActions = {
                    Bind(Bind(new MenuItem { Text = "Edit"}, MenuItem.CommandProperty, "BindingContext.SessionAggregationEditCommand", this), MenuItem.CommandParameterProperty, "."),
                    Bind(Bind(new MenuItem { Text = "Delete", IsDestructive = true}, MenuItem.CommandProperty, "BindingContext.SessionAggregationDeleteCommand", this), MenuItem.CommandParameterProperty, "."),
                }
            };
        }

        /// <summary>
        /// With a null source the binding resolves against the element's BindingContext, which for
        /// template content is the list item.
        /// </summary>
        static T Bind<T>(T bindable, BindableProperty property, string path, object source = null) where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, source: source));
            // Returning the same instance lets calls nest inside object initializers, such as the
            // double Bind on the frame.
            return bindable;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level key shadows an
        /// application one with the same name.
        /// </summary>
        object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A key missing from both dictionaries fails while the cell is being built rather than
            // leaving a default color or style.
            throw new ArgumentException($"Resource '{key}' not found.", nameof(key));
        }
    }
}
