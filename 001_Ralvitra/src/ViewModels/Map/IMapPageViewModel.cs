/*
 * Declares a map page view model holding a Project, an IModelProvider and an observable collection
 * of Xamarin.Forms.Maps pins.
 */
using Ralvitra.Model.Project;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;

namespace Ralvitra.ViewModels.Map
{
    public interface IMapPageViewModel : IBasePageViewModel
    {
        Model.Project.Project Project { get; set; }
        IModelProvider ModelProvider { get; set; }
        ObservableCollection<Pin> MapPins { get; set; }
    }
}
