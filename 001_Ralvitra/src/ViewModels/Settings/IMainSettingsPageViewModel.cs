/*
 * Declares the main settings page view model with a HasProLicense flag and seven settable
 * parameterless commands.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Settings
{
    public interface IMainSettingsPageViewModel : IBasePageViewModel
    {
        bool HasProLicense { get; set; }
        /// <summary>
        /// Each command has a setter, so it can be reassigned after binding, and views only see the
        /// new instance if a change notification is raised.
        /// </summary>
        DelegateCommand LicensesTapped { get; set; }
        DelegateCommand GeneralSettingsTapped { get; set; }
        DelegateCommand DataAcquisitionSettingsTapped { get; set; }
        DelegateCommand MechanicalSettingsTapped { get; set; }
        DelegateCommand CalculationSettingsTapped { get; set; }
        DelegateCommand StatisticsSettingsTapped { get; set; }
        DelegateCommand CompactionSettingsTapped { get; set; }
    }
}
