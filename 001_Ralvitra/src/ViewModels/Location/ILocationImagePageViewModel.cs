/*
 * Declares a single-picture page view model: the RalvitraLocationFile, its content as a byte
 * array, a busy flag and one delete command.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Location
{
    public interface ILocationImagePageViewModel : IBasePageViewModel
    {
        RalvitraLocationFile File { get; set; }
        byte[] FileStream { get; set; }
        bool DeletingPicture { get; set; }
        DelegateCommand DeleteAPictureCommand { get; }
    }
}
