/*
 * View model for a license request form: name, contact mail, DeviceSn and additional info, with
 * send and cancel commands.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.License
{
	public interface IRequestLicensePageViewModel : IBasePageViewModel
	{
		string Name { get; set; }

		string ContactMail { get; set; }

		string DeviceSn { get; set; }

		string AdditionalInfo { get; set; }

		DelegateCommand SendLicenseRequestCommand { get; }

		DelegateCommand CancelCommand { get; }
	}
}
