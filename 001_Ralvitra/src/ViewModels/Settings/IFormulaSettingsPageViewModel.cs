/*
 * Declares a formula-settings view model with calculation and device settings objects, a saving
 * flag, and three commands besides save. It also holds two double values, the selected
 * CalculationType, two tap flags, and a mold height held as a string with its label.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Settings
{
    public interface IFormulaSettingsPageViewModel : IBasePageViewModel
    {
        UserCalculationSettings CalculationSettings { get; set; }
        UserDeviceSettings UserDeviceSettings { get; set; }
        bool SavingSettings { get; set; }
        DelegateCommand SaveSettingsTapped { get; }
        DelegateCommand FormulaInfoTapped { get; }
        DelegateCommand FieldCalculationTypeTapped { get; }
        DelegateCommand LabCalculationTypeTapped { get; }
        /// <summary>
        /// These two are doubles, unlike MoldHeightValue, which is a string and must be parsed by
        /// implementers.
        /// </summary>
        double FieldRatio { get; set; }
        double FieldStressDistribution { get; set; }
        /// <summary>
        /// The contract doesn't tie Calculation to the two tap flags below, so implementers must
        /// keep them consistent.
        /// </summary>
        CalculationType Calculation { get; set; }
        bool FiledTapped { get; set; }
        bool LablTapped { get; set; }
        string MoldHeightValue { get; set; }
        string MoldHeightLabel { get; set; }
    }
}
