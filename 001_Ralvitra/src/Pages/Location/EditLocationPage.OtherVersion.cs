/*
 * Binds a location-editing page, its validation behavior and its map to one view model when the
 * page appears, and builds list cells for pictures with a rotated thumbnail and a delete action.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Ralvitra.Models;
using Ralvitra.Services;
using Prism.AppModel;
using Prism.Navigation;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLocationPage : ContentPage, INavigationAware
    {
        public EditLocationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These contexts are reassigned on every appearance, so all three share the same view
            // model.
            LocationEditPage.BindingContext = viewModel;
            NotEmptyLocationEditBehavior.BindingContext = viewModel;
            EditLocationMap.BindingContext = viewModel;

            // With no entries to check duplicates against, the behavior is given no property name
            // to check.
            if (viewModel.SearchToCheckDuplicates.Count == 0)
            {
                NotEmptyLocationEditBehavior.ViewModelPropertyToCheck = "";
            }
        }

        private ViewCell CreatePictureCell()
        {
            var deleteItem = new MenuItem
            {
                Text = "Delete",
                IsDestructive = true
            };
            // The source is the page, so the command comes from the page's view model, not from
            // the list item.
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeletePicFromList", source: LocationEditPage));
            // "." passes the list item itself as the command parameter.
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            object converter;
            // Page resources are searched first, then application resources; if neither has the
            // key, the binding gets a null converter.
            if (!Resources.TryGetValue("ByteArrayToImageConverter", out converter))
            {
                Application.Current.Resources.TryGetValue("ByteArrayToImageConverter", out converter);
            }

            var thumbnail = new Image
            {
                HeightRequest = 98,
                WidthRequest = 98,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(4, 0, 4, 0)
            };
            thumbnail.SetBinding(Image.SourceProperty, new Binding("ThumbnailImage", converter: converter as IValueConverter));

            // The wrapper is rotated 90 degrees, not the image itself.
            var thumbnailFrame = new ContentView
            {
                Rotation = 90,
                Padding = new Thickness(1),
                Content = thumbnail
            };

            var cell = new ViewCell
            {
                View = thumbnailFrame
            };
            cell.ContextActions.Add(deleteItem);

            return cell;
        }
    }
}
