/*
 * Builds the row template for a picture list. Each row shows a rotated 98-unit thumbnail passed
 * through a converter found by key, plus a destructive Delete context action whose command comes
 * from CreationPage's binding context and receives the row's item.
 */
namespace Ralvitra.Pages.Location {
    using Xamarin.Forms;
    
    
    public partial class CreateLocationPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.INavigationAware, global::Prism.Navigation.INavigatedAware, global::Prism.Navigation.INavigatingAware {
        
        private DataTemplate CreatePictureTemplate() {
            return new DataTemplate(() => {
                var deleteItem = new MenuItem {
                    Text = "Delete",
                    IsDestructive = true
                };
                // Source is CreationPage, so the path resolves against the page's binding context
                // rather than the row's picture item.
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeletePicFromList", source: CreationPage));
                // The path "." passes the row's whole item as the command parameter.
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                
                var thumbnail = new Image {
                    HeightRequest = 98D,
                    WidthRequest = 98D,
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(4D, 0D, 4D, 0D)
                };
                // If FindConverter returns null, the binding runs with no converter.
                thumbnail.SetBinding(Image.SourceProperty, new Binding("ThumbnailImage", converter: FindConverter("ByteArrayToImageConverter")));
                
                var container = new ContentView {
                    Rotation = 90D,
                    Padding = new Thickness(1D),
                    Content = thumbnail
                };
                
                var cell = new ViewCell {
                    View = container
                };
                cell.ContextActions.Add(deleteItem);
                return cell;
            });
        }
        
        private IValueConverter FindConverter(string key) {
            object value;
            // Page resources take precedence over application resources. An entry under the key
            // that is not a converter yields null instead of falling through to the application
            // level.
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return value as IValueConverter;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value as IValueConverter;
            }
            return null;
        }
    }
}
