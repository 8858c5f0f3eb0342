/*
 * Stores compaction criteria for a location as an SQLite row, and suggests a (low, high) pair from
 * a gnValue and a moisture reading. Compaction is a persisted record keyed by an auto-incremented
 * id and found by location. CompactionCalculation holds one static lookup that sends the two
 * inputs through fixed bands and returns (0, 0) when no band applies. The two types share no state
 * and need no call order.
 */
using Prism.Mvvm;
using SQLite;
using System;

namespace Ralvitra.Model.Compaction
{
    /// <summary>
    /// One row of criteria for a location. The Emoduli, Deflection, DeltaDeflection and
    /// CorrectedEmoduli groups each carry a required flag, a required drop count, target values and
    /// a comparison type.
    /// </summary>
    public class Compaction : BindableBase
    {
        /// <summary>
        /// Stays zero until the row is inserted, when SQLite assigns the next id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CompactionId { get; set; }
        /// <summary>
        /// Indexed for lookup by location but not unique, so one location can hold several rows.
        /// </summary>
        [Indexed]
        public int LocationId { get; set; }
        public CustomCompactionType Type { get; set; }
        public CompactionState State { get; set; }
        public double CompactionValue { get; set; }
        public bool TargetEmoduliDropsRequired { get; set; }
        public int TargetEmoduliDropsRequiredCount { get; set; }
        public double TargetEmoduli { get; set; }
        public double TargetPercentageEmoduli { get; set; }
        public CompactionComparisonType EmoduliComparison { get; set; }
        public bool TargetDeflectionDropsRequired { get; set; }
        public int TargetDeflectionDropsRequiredCount { get; set; }
        public double TargetDeflection { get; set; }
        public double TargetPercentageDeflection { get; set; }
        public CompactionComparisonType DeflectionComparison { get; set; }
        public bool DeltaDeflectionDropsRequired { get; set; }
        public int DeltaDeflectionDropsRequiredCount { get; set; }
        /// <summary>
        /// Unlike the other groups, delta deflection has only a percentage target and no absolute
        /// target value.
        /// </summary>
        public double TargetPercentageDeltaDeflection { get; set; }
        public CompactionComparisonType DeltaDeflectionComparison { get; set; }
        public bool TargetCorrectedEmoduliDropsRequired { get; set; }
        public int TargetCorrectedEmoduliDropsRequiredCount { get; set; }
        /// <summary>
        /// The corrected group keeps two further values and a top-layer thickness beside its
        /// target.
        /// </summary>
        public double TargetCorrectedEmoduli { get; set; }
        public double TargetCorrectedEmoduliOne { get; set; }
        public double TargetCorrectedEmoduliTwo { get; set; }
        public double TargetCorrectedEmoduliTopLayerThickness { get; set; }
        public CompactionComparisonType TargetCorrectedEmoduliComparison { get; set; }
    }

    /// <summary>
    /// Has no fields, so the lookup needs no setup and can be called from anywhere.
    /// </summary>
    public class CompactionCalculation
    {
        /// <summary>
        /// Walks an else-if chain of gnValue bands and returns the pair from the first band whose
        /// test passes. Once a band is entered, a moisture that fits none of its inner cases ends
        /// at (0, 0) rather than trying later bands. Gaps in gnValue also yield (0, 0): above 6 up
        /// to 15, exactly 15, 20, 25 or 30, and 35 or more. Example: gnValue 4.2 with moisture 8
        /// takes the 4 to 4.5 band and the 7 to 9 case, giving (340, 380).
        /// </summary>
        public static (double, double) MdotValueSuggestion(double gnValue, double moisture)
        {
            // The gnValue and moisture tests sit in one condition. A gnValue below 3.1 with
            // moisture outside 10 to 14 therefore skips this band, and since no later band accepts
            // gnValues under 3.1, it ends at (0, 0).
            if (gnValue < 3.1 && moisture >= 10 && moisture <= 14)
            {
                // Maps moisture 10 to 14 onto 0 to 1 in double arithmetic. Moisture 12 gives 1 -
                // 2/4 = 0.5 and returns (500, 1100); moisture 13.2 gives 0.8 and returns (700,
                // 1300); moisture 14 gives 1 and returns (1000, 1600).
                var Temp = 1 - (14 - moisture) / 4;

                // The five cases cover every Temp value, so this band always returns; Temp below
                // 0.75 means moisture under 13.
                if (Temp < 0.75)
                {
                    return (500, 1100);
                }
                else if(Temp >= 0.75 && Temp < 0.8)
                {
                    return (600, 1200);
                }
                else if (Temp >= 0.8 && Temp < 0.85)
                {
                    return (700, 1300);
                }
                else if (Temp >= 0.85 && Temp < 0.9)
                {
                    return (800, 1400);
                }
                else if (Temp >= 0.9)
                {
                    return (1000, 1600);
                }
            }
            else if (gnValue >= 3.1 && gnValue <= 3.5)
            {
                // Moisture cases are half-open steps of 2 from 5 up to but not including 11, so
                // moisture below 5 or at 11 and above gives (0, 0) here.
                if (moisture >= 5 && moisture < 7)
                {
                    return (200, 220);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (240, 280);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (320, 340);
                }
            }
            else if (gnValue > 3.5 && gnValue <= 4)
            {
                // Uses the same moisture cases as the 3.1 to 3.5 band but returns higher pairs.
                // Bands above 3.5 exclude their lower edge and include their upper edge, so
                // gnValue 4 lands here and not in the next band.
                if (moisture >= 5 && moisture < 7)
                {
                    return (200, 240);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (300, 340);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (380, 400);
                }
            }
            else if (gnValue > 4 && gnValue <= 4.5)
            {
                if (moisture >= 5 && moisture < 7)
                {
                    return (260, 280);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (340, 380);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (420, 440);
                }
            }
            else if (gnValue > 4.5 && gnValue <= 5)
            {
                if (moisture >= 5 && moisture < 7)
                {
                    return (300, 340);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (380, 420);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (460, 480);
                }
            }
            else if (gnValue > 5 && gnValue <= 5.5)
            {
                if (moisture >= 5 && moisture < 7)
                {
                    return (340, 360);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (420, 440);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (500, 520);
                }
            }
            else if (gnValue > 5.5 && gnValue <= 6)
            {
                if (moisture >= 5 && moisture < 7)
                {
                    return (380, 420);
                }
                else if (moisture >= 7 && moisture < 9)
                {
                    return (480, 500);
                }
                else if (moisture >= 9 && moisture < 11)
                {
                    return (560, 580);
                }
            }
            else if (gnValue > 15 && gnValue < 20 && moisture >= 10 && moisture <= 14)
            {
                // Uses the same scaling and pairs as the band under 3.1, so a gnValue above 15 and
                // below 20 with moisture 10 to 14 gets identical suggestions.
                var Temp = 1 - (14 - moisture) / 4;

                if (Temp < 0.75)
                {
                    return (500, 1100);
                }
                else if (Temp >= 0.75 && Temp < 0.8)
                {
                    return (600, 1200);
                }
                else if (Temp >= 0.8 && Temp < 0.85)
                {
                    return (700, 1300);
                }
                else if (Temp >= 0.85 && Temp < 0.9)
                {
                    return (800, 1400);
                }
                else if (Temp >= 0.9)
                {
                    return (1000, 1600);
                }
            }
            else if (gnValue > 20 && gnValue < 25 && moisture >= 15 && moisture <= 20)
            {
                // Scale shifted to moisture 15 to 20. Moisture 19.5 gives 1 - 0.5/4 = 0.875 and
                // returns (1200, 1900); moisture 18 gives 0.5 and returns (800, 1400).
                var Temp = 1 - (20 - moisture) / 4;

                if (Temp < 0.75)
                {
                    return (800, 1400);
                }
                else if (Temp >= 0.75 && Temp < 0.8)
                {
                    return (900, 1600);
                }
                else if (Temp >= 0.8 && Temp < 0.85)
                {
                    return (1000, 1700);
                }
                else if (Temp >= 0.85 && Temp < 0.9)
                {
                    return (1200, 1900);
                }
                else if (Temp >= 0.9)
                {
                    return (1400, 2100);
                }
            }
            else if (gnValue > 25 && gnValue < 30 && moisture >= 20 && moisture <= 25)
            {
                // Same shape with 25 as the top of the moisture range. Moisture 24 gives exactly
                // 0.75, which the >= test puts in the second case, (1200, 1900).
                var Temp = 1 - (25 - moisture) / 4;

                if (Temp < 0.75)
                {
                    return (1000, 1700);
                }
                else if (Temp >= 0.75 && Temp < 0.8)
                {
                    return (1200, 1900);
                }
                else if (Temp >= 0.8 && Temp < 0.85)
                {
                    return (1400, 2100);
                }
                else if (Temp >= 0.85 && Temp < 0.9)
                {
                    return (1600, 2300);
                }
                else if (Temp >= 0.9)
                {
                    return (1800, 2600);
                }
            }
            else if (gnValue > 30 && gnValue < 35 && moisture >= 25 && moisture <= 30)
            {
                // Moisture 30 gives 1 and returns the top pair (2200, 3000); moisture 27 gives
                // 0.25 and returns (1300, 2000).
                var Temp = 1 - (30 - moisture) / 4;

                if (Temp < 0.75)
                {
                    return (1300, 2000);
                }
                else if (Temp >= 0.75 && Temp < 0.8)
                {
                    return (1500, 2200);
                }
                else if (Temp >= 0.8 && Temp < 0.85)
                {
                    return (1700, 2400);
                }
                else if (Temp >= 0.85 && Temp < 0.9)
                {
                    return (1900, 2700);
                }
                else if (Temp >= 0.9)
                {
                    return (2200, 3000);
                }
            }
            // Reached when no band or inner case matched, so a zero pair means no suggestion
            // rather than an error.
            return (0, 0);
        }
    }
}
