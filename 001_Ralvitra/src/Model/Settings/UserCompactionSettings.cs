/*
 * Stored per-system compaction criteria, indexed by AppSystemId. Four criteria share one shape: a
 * Selected flag, a DropsRequired flag with a count, targets and a comparison type. Emoduli and
 * deflection carry an absolute target and a percentage, and delta deflection only a percentage.
 * Corrected emoduli carries a target, two further values and a top layer thickness. All properties
 * are plain, so despite BindableBase they raise no change notification.
 */
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Synching;
using Prism.Mvvm;
using SQLite;

namespace Ralvitra.Model.Settings
{
    public class UserCompactionSettings : BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int UserCompactionSettingsId { get; set; }
        [Indexed]
        public int AppSystemId { get; set; }

        public bool TargetEmoduliSelected { get; set; }
        public bool TargetEmoduliDropsRequired { get; set; }
        public int TargetEmoduliDropsRequiredCount { get; set; }
        public double TargetEmoduli { get; set; }
        public double TargetPercentageEmoduli { get; set; }
        public CompactionComparisonType EmoduliComparison { get; set; }

        public bool TargetDeflectionSelected { get; set; }
        public bool TargetDeflectionDropsRequired { get; set; }
        public int TargetDeflectionDropsRequiredCount { get; set; }
        public double TargetDeflection { get; set; }
        public double TargetPercentageDeflection { get; set; }
        public CompactionComparisonType DeflectionComparison { get; set; }

        public bool DeltaDeflectionSelected { get; set; }
        public bool DeltaDeflectionDropsRequired { get; set; }
        public int DeltaDeflectionDropsRequiredCount { get; set; }
        public double TargetPercentageDeltaDeflection { get; set; }
        public CompactionComparisonType DeltaDeflectionComparison { get; set; }

        public bool TargetCorrectedEmoduliSelected { get; set; }
        public bool TargetCorrectedEmoduliDropsRequired { get; set; }
        public int TargetCorrectedEmoduliDropsRequiredCount { get; set; }

        /// <summary>
        /// Unlike the other criteria, this one has no percentage target.
        /// </summary>
        public double TargetCorrectedEmoduli { get; set; }
        public double TargetCorrectedEmoduliOne { get; set; }
        public double TargetCorrectedEmoduliTwo { get; set; }
        public double TargetCorrectedEmoduliTopLayerThickness { get; set; }
        public CompactionComparisonType TargetCorrectedEmoduliComparison { get; set; }
    }
}
