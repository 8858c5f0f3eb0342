/*
 * Declares a tabbed info page view model with a RalvitraLocation, an int ImagesCount and one
 * parameterless command.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Location
{
    public interface ILocationInfoPageViewModel : IBaseTabbedPageViewModel
    {
        RalvitraLocation Location { get; set; }
        int ImagesCount { get; set; }
        DelegateCommand CreateLocationCommand { get; }
    }
}
