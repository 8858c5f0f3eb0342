// Stand-in for Prism.Forms (Prism.Services, Prism.Services.Dialogs): IPageDialogService, which shows alerts and
// action sheets with Page.DisplayAlert / DisplayActionSheet (Xamarin.Forms hands them to the host through
// MessagingCenter, and the host's answer completes the task).
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    /// <summary>Shows dialogs on the page of the view model it was made for, while the platform shows that page
    /// (IsPlatformEnabled; Xamarin.Forms holds back a dialog of any other page), else on Application.MainPage.</summary>
    public class PageDialogService : IPageDialogService
    {
        readonly Application application;

        public PageDialogService(Application application) { this.application = application; }

        public Page Page { get; set; }

        Page Target => Page != null && (Page.IsPlatformEnabled || application.MainPage == null) ? Page : application.MainPage;

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => Target.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => Target.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => Target.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}

namespace Prism.Services.Dialogs
{
    /// <summary>Only named: the project imports this namespace, but opens no dialog through it.</summary>
    public interface IDialogService
    {
    }
}
