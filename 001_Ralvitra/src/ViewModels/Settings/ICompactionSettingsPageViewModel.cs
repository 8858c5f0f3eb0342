/*
 * Declares a compaction-settings page view model with the UserCompactionSettings object, a saving
 * flag and a save command. For each of five options (disabled, Emoduli, deflection, delta
 * deflection and target-corrected Emoduli) it has a tap command and a Selected flag. The four
 * options other than disabled also have an info command and drop-required members. Numeric inputs
 * are exposed as Value strings, each beside a matching Label string.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace Ralvitra.ViewModels.Settings
{
    public interface ICompactionSettingsPageViewModel : IBasePageViewModel
    {
        UserCompactionSettings CompactionSettings { get; set; }
        bool SavingSettings { get; set; }
        /// <summary>
        /// This command has a setter, as do the four DropsRequiredTapped commands, so the instance
        /// can be replaced. A bound view only picks up the replacement if a change notification is
        /// raised.
        /// </summary>
        DelegateCommand SaveCompactionSettingsCommmand { get; set; }
        DelegateCommand DisabledTapped { get; }
        DelegateCommand EmoduliTapped { get; }
        DelegateCommand EmoduliInfoTapped { get; }
        DelegateCommand EmoduliDropsRequiredTapped { get; set; }
        DelegateCommand DeflectionTapped { get; }
        DelegateCommand DeflectionInfoTapped { get; }
        DelegateCommand DeflectionDropsRequiredTapped { get; set; }
        DelegateCommand DeltaDeflectionTapped { get; }
        DelegateCommand DeltaDeflectionInfoTapped { get; }
        DelegateCommand DeltaDeflectionDropsRequiredTapped { get; set; }
        DelegateCommand TargetCorrectedEmoduliTapped { get; }
        DelegateCommand TargetCorrectedEmoduliInfoTapped { get; }
        DelegateCommand TargetCorrectedEmoduliDropsRequiredTapped { get; set; }
        /// <summary>
        /// These are five independent Selected booleans, and nothing in the contract forces exactly
        /// one of them to be true, so implementers must enforce any exclusivity.
        /// </summary>
        bool DisabledSelected { get; set; }
        bool EmoduliSelected { get; set; }
        bool TargetEmoduliDropsRequired { get; set; }
        /// <summary>
        /// Drop counts are plain ints with no range stated here, so zero or negative values are not
        /// excluded by the contract.
        /// </summary>
        int TargetEmoduliDropsRequiredCount { get; set; }
        /// <summary>
        /// Numeric settings are typed as strings, so parsing, and handling of empty or malformed
        /// text, falls to the implementer.
        /// </summary>
        string TargetEmoduliValue { get; set; }
        string TargetEmoduliLabel { get; set; }
        bool DeflectionSelected { get; set; }
        bool DeflectionDropsRequired { get; set; }
        int DeflectionDropsRequiredCount { get; set; }
        string DeflectionValue { get; set; }
        string DeflectionLabel { get; set; }
        bool DeltaDeflectionSelected { get; set; }
        bool DeltaDeflectionDropsRequired { get; set; }
        int DeltaDeflectionDropsRequiredCount { get; set; }
        bool TargetCorrectedEmoduliSelected { get; set; }
        bool TargetCorrectedEmoduliDropsRequired { get; set; }
        int TargetCorrectedEmoduliDropsRequiredCount { get; set; }
        string TargetCorrectedEmoduliOneValue { get; set; }
        string TargetCorrectedEmoduliOneLabel { get; set; }
        string TargetCorrectedEmoduliTwoValue { get; set; }
        string TargetCorrectedEmoduliTwoLabel { get; set; }
        string TargetCorrectedEmoduliTopLayerThicknessValue { get; set; }
        string TargetCorrectedEmoduliTopLayerThicknessLabel { get; set; }
    }
}
