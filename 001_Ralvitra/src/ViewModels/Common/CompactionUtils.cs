/*
 * Creates compaction records for a location from the user's compaction settings and later
 * recomputes each one against the location's drops. MakeCompactions adds one NotComputed record
 * per kind selected in the settings, up to four kinds. It copies the thresholds onto each record,
 * so the update methods read them from the compaction and not from the settings. UpdateCompactions
 * loads the location's drops once and sends each stored compaction to the updater for its type.
 * Each updater re-reads the record by id, sets State and CompactionValue from the newest drop or
 * drops, and saves it.
 */
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Common
{
    public class CompactionUtils
    {   

        /// <summary>
        /// Inserts up to four new compactions for the location, one for each of the four Selected
        /// flags that is set. Each starts as NotComputed with CompactionValue 0 until
        /// UpdateCompactions or an updater evaluates it. If no flag is set, nothing is created.
        /// Existing compactions for the location are not checked, so each call adds new records.
        /// </summary>
        public static async Task MakeCompactions(int locationId, IModelProvider modelProvider)
        {
            // Settings are read once per call, so all records created here carry thresholds from
            // the same snapshot.
            var compactionSettings = await modelProvider.GetCompactionSettings();
            if (compactionSettings.TargetEmoduliSelected)
            {
                var cEmoduli = new Model.Compaction.Compaction()
                {
                    LocationId = locationId,
                    Type = CustomCompactionType.Emoduli,
                    State = CompactionState.NotComputed,
                    CompactionValue = 0.0,
                    TargetEmoduliDropsRequired = compactionSettings.TargetEmoduliDropsRequired,
                    TargetEmoduliDropsRequiredCount = compactionSettings.TargetEmoduliDropsRequiredCount,
                    TargetEmoduli = compactionSettings.TargetEmoduli,
                    TargetPercentageEmoduli = compactionSettings.TargetPercentageEmoduli,
                    EmoduliComparison = compactionSettings.EmoduliComparison,
                };
                await modelProvider.CreateCompaction(cEmoduli);
            }
            if (compactionSettings.TargetDeflectionSelected)
            {
                var cDeflection = new Model.Compaction.Compaction()
                {
                    LocationId = locationId,
                    Type = CustomCompactionType.Deflection,
                    State = CompactionState.NotComputed,
                    CompactionValue = 0.0,
                    TargetDeflectionDropsRequired = compactionSettings.TargetDeflectionDropsRequired,
                    TargetDeflectionDropsRequiredCount = compactionSettings.TargetDeflectionDropsRequiredCount,
                    TargetDeflection = compactionSettings.TargetDeflection,
                    TargetPercentageDeflection = compactionSettings.TargetPercentageDeflection,
                    DeflectionComparison = compactionSettings.DeflectionComparison,
                };
                await modelProvider.CreateCompaction(cDeflection);
            }
            if (compactionSettings.DeltaDeflectionSelected)
            {
                var cDelta = new Model.Compaction.Compaction()
                {
                    LocationId = locationId,
                    Type = CustomCompactionType.DeflectionDelta,
                    State = CompactionState.NotComputed,
                    CompactionValue = 0.0,
                    DeltaDeflectionDropsRequired = compactionSettings.DeltaDeflectionDropsRequired,
                    DeltaDeflectionDropsRequiredCount = compactionSettings.DeltaDeflectionDropsRequiredCount,
                    TargetPercentageDeltaDeflection = compactionSettings.TargetPercentageDeltaDeflection,
                    DeltaDeflectionComparison = compactionSettings.DeltaDeflectionComparison,
                };
                await modelProvider.CreateCompaction(cDelta);
            }
            if (compactionSettings.TargetCorrectedEmoduliSelected)
            {
                var cTgCorEmoduli = new Model.Compaction.Compaction()
                {
                    LocationId = locationId,
                    Type = CustomCompactionType.TargetCorrectedEmoduli,
                    State = CompactionState.NotComputed,
                    CompactionValue = 0.0,
                    TargetCorrectedEmoduliDropsRequired = compactionSettings.TargetCorrectedEmoduliDropsRequired,
                    TargetCorrectedEmoduliDropsRequiredCount = compactionSettings.TargetCorrectedEmoduliDropsRequiredCount,
                    TargetCorrectedEmoduli = compactionSettings.TargetCorrectedEmoduli,
                    TargetCorrectedEmoduliOne = compactionSettings.TargetCorrectedEmoduliOne,
                    TargetCorrectedEmoduliTwo = compactionSettings.TargetCorrectedEmoduliTwo,
                    TargetCorrectedEmoduliTopLayerThickness = compactionSettings.TargetCorrectedEmoduliTopLayerThickness,
                    TargetCorrectedEmoduliComparison = compactionSettings.TargetCorrectedEmoduliComparison,
                };
                await modelProvider.CreateCompaction(cTgCorEmoduli);
            }
        }

        /// <summary>
        /// Returns the compactions that were found and recomputed for the location. If the location
        /// has no compactions, the list is empty and drops are never loaded.
        /// </summary>
        public static async Task<List<Model.Compaction.Compaction>> UpdateCompactions(int locationId, IModelProvider modelProvider, UserDeviceSettings devSettings)
        {
            var compactions = await modelProvider.GetCompactions(locationId);
            var computed = new List<Model.Compaction.Compaction>();
            if (compactions.Any())
            {
                // Drops are fetched once and shared by every updater in the loop instead of being
                // reloaded for each compaction.
                var ralvitraDrops = await modelProvider.GetRalvitraDrops(locationId);
                var drops = ralvitraDrops.ToList();
                foreach (var compaction in compactions)
                {
                    // Stays null for a type none of the four branches handles, and for a record an
                    // updater could not re-read. Such compactions are left out of the result.
                    Model.Compaction.Compaction updated = null;
                    if (compaction.Type == CustomCompactionType.Emoduli)
                    {
                        // Only the id is passed on, because the updater reloads the compaction and
                        // saves its own copy.
                        updated = await UpdateEmoduliCompaction(compaction.CompactionId, modelProvider, drops);
                    }
                    if (compaction.Type == CustomCompactionType.Deflection)
                    {
                        updated = await UpdateDeflectionCompaction(compaction.CompactionId, modelProvider, drops);
                    }
                    if (compaction.Type == CustomCompactionType.DeflectionDelta)
                    {
                        updated = await UpdateDeflectionDeltaCompaction(compaction.CompactionId, modelProvider, drops);
                    }
                    if (compaction.Type == CustomCompactionType.TargetCorrectedEmoduli)
                    {
                        // This is the only kind that also needs the device settings, for the
                        // radial offset used in its formula.
                        updated = await UpdateTargetCorrectedEmoduliCompaction(compaction.CompactionId, modelProvider, devSettings, drops);
                    }
                    if (updated != null)
                    {
                        computed.Add(updated);
                    }
                }
            }
            return computed;
        }

        /// <summary>
        /// Scores a stored Emoduli compaction from the E1 value of the newest drop. A missing
        /// record is returned as null. A record of another type is returned unchanged and is not
        /// saved.
        /// </summary>
        public static async Task<Model.Compaction.Compaction> UpdateEmoduliCompaction(int compactionId, IModelProvider modelProvider, List<RalvitraDrop> drops)
        {
            var compaction = await modelProvider.GetCompaction(compactionId);
            if (compaction != null && compaction.Type == CustomCompactionType.Emoduli)
            {
                // Without the drops-required flag, any count of one or more is enough. With it,
                // for example a required count of 3 and 2 drops, the record drops back to
                // NotComputed.
                bool enoughDrops = true;
                if (compaction.TargetEmoduliDropsRequired)
                {
                    enoughDrops = drops.Count >= compaction.TargetEmoduliDropsRequiredCount;
                }
                // NotComputed also resets CompactionValue to 0, so a stale ratio from an earlier
                // run does not survive when drops are removed.
                if (!enoughDrops || drops.Count < 1)
                {
                    compaction.State = CompactionState.NotComputed;
                    compaction.CompactionValue = 0.0;
                }
                else
                {
                    // The newest drop is taken as the one with the highest RalvitraDropId, so Average
                    // over this single item equals its value.
                    var lastDrops = drops.OrderByDescending(g => g.RalvitraDropId).Take(1);
                    // Example: newest E1 47.5 and TargetEmoduli 50 give a ratio of 0.95. With
                    // TargetPercentageEmoduli 0.95 this passes, because the test is at least the
                    // target.
                    var ratio = lastDrops.Average(f => f.E1) / compaction.TargetEmoduli;
                    bool passed = ratio >= compaction.TargetPercentageEmoduli;
                    compaction.CompactionValue = ratio;
                    compaction.State = passed ? CompactionState.Compacted : CompactionState.NotCompacted;
                }
                // The record is saved in both branches, so a NotComputed result is also written
                // back.
                await modelProvider.SaveCompaction(compaction);
            }
            return compaction;
        }

        /// <summary>
        /// Scores a Deflection compaction from the PeakD1 of the newest drop. It follows the same
        /// drop-count gate and null handling as the Emoduli updater.
        /// </summary>
        public static async Task<Model.Compaction.Compaction> UpdateDeflectionCompaction(int compactionId, IModelProvider modelProvider, List<RalvitraDrop> drops)
        {
            var compaction = await modelProvider.GetCompaction(compactionId);
            if (compaction != null && compaction.Type == CustomCompactionType.Deflection)
            {
                bool enoughDrops = true;
                if (compaction.TargetDeflectionDropsRequired)
                {
                    enoughDrops = drops.Count >= compaction.TargetDeflectionDropsRequiredCount;
                }
                if (!enoughDrops || drops.Count < 1)
                {
                    compaction.State = CompactionState.NotComputed;
                    compaction.CompactionValue = 0.0;
                }
                else
                {
                    var lastDrops = drops.OrderByDescending(g => g.RalvitraDropId).Take(1);
                    var ratio = lastDrops.Average(f => f.PeakD1) / compaction.TargetDeflection;
                    // Here lower is better. For example, PeakD1 2.1 against TargetDeflection 2.0
                    // gives 1.05, which is at most 1.1 and so counts as Compacted.
                    bool passed = ratio <= compaction.TargetPercentageDeflection;
                    compaction.CompactionValue = ratio;
                    compaction.State = passed ? CompactionState.Compacted : CompactionState.NotCompacted;
                }
                await modelProvider.SaveCompaction(compaction);
            }
            return compaction;
        }

        /// <summary>
        /// Scores a DeflectionDelta compaction from the relative change in PeakD1 between the two
        /// newest drops, ordered by RalvitraDropId.
        /// </summary>
        public static async Task<Model.Compaction.Compaction> UpdateDeflectionDeltaCompaction(int compactionId, IModelProvider modelProvider, List<RalvitraDrop> drops)
        {
            var compaction = await modelProvider.GetCompaction(compactionId);
            if (compaction != null && compaction.Type == CustomCompactionType.DeflectionDelta)
            {
                bool enoughDrops = true;
                if (compaction.DeltaDeflectionDropsRequired)
                {
                    enoughDrops = drops.Count >= compaction.DeltaDeflectionDropsRequiredCount;
                }
                // At least two drops are needed even when the drops-required flag is off, because
                // the delta compares a pair.
                if (!enoughDrops || drops.Count < 2)
                {
                    compaction.State = CompactionState.NotComputed;
                    compaction.CompactionValue = 0.0;
                }
                else
                {
                    // Index 0 is the newest drop and index 1 is the one before it. The older
                    // drop's value is the divisor.
                    var lastDrops = drops.OrderByDescending(g => g.RalvitraDropId).Take(2).ToList();
                    // Example: newest 1.8 and previous 2.0 give |1.8 − 2.0| / 2.0 = 0.1. It passes
                    // when this is at most TargetPercentageDeltaDeflection.
                    var delta = Math.Abs(lastDrops[0].PeakD1 - lastDrops[1].PeakD1) / lastDrops[1].PeakD1;
                    bool passed = delta <= compaction.TargetPercentageDeltaDeflection;
                    compaction.CompactionValue = delta;
                    compaction.State = passed ? CompactionState.Compacted : CompactionState.NotCompacted;
                }
                await modelProvider.SaveCompaction(compaction);
            }
            return compaction;
        }

        /// <summary>
        /// Compares the newest drop's E1 with an expected value built from a two-layer model. The
        /// model uses the top layer thickness, the two layer moduli and the device's
        /// RadialOffsetD1.
        /// </summary>
        public static async Task<Model.Compaction.Compaction> UpdateTargetCorrectedEmoduliCompaction(int compactionId, IModelProvider modelProvider, UserDeviceSettings devSettings, List<RalvitraDrop> drops)
        {
            var compaction = await modelProvider.GetCompaction(compactionId);
            if (compaction != null && compaction.Type == CustomCompactionType.TargetCorrectedEmoduli)
            {
                bool enoughDrops = true;
                if (compaction.TargetCorrectedEmoduliDropsRequired)
                {
                    enoughDrops = drops.Count >= compaction.TargetCorrectedEmoduliDropsRequiredCount;
                }
                if (!enoughDrops || drops.Count < 1)
                {
                    compaction.State = CompactionState.NotComputed;
                    compaction.CompactionValue = 0.0;
                }
                else
                {
                    var lastDrops = drops.OrderByDescending(g => g.RalvitraDropId).Take(1);
                    var measuredEmoduli = lastDrops.Average(f => f.E1);

                    // Example: thickness 0.3 with RadialOffsetD1 0.3 gives a thicknessRatio of 1.
                    var thicknessRatio = compaction.TargetCorrectedEmoduliTopLayerThickness / devSettings.RadialOffsetD1;
                    // Cube root of One/Two. For example, One 80 and Two 10 give 8^(1/3) = 2.
                    var moduliRatio = Math.Pow(compaction.TargetCorrectedEmoduliOne / compaction.TargetCorrectedEmoduliTwo, 1.0 / 3.0);
                    // With the example values, 1 / (10 · √(1 + (1·2)²)) = 1 / 22.36 ≈ 0.04472.
                    var lowerLayerPart = 1.0 / (compaction.TargetCorrectedEmoduliTwo * Math.Sqrt(1.0 + Math.Pow(thicknessRatio * moduliRatio, 2.0)));
                    // With the example values, (1 − 1/√2) / 80 ≈ 0.2929 / 80 ≈ 0.00366.
                    var topLayerPart = (1.0 - 1.0 / Math.Sqrt(1.0 + Math.Pow(thicknessRatio, 2.0))) / compaction.TargetCorrectedEmoduliOne;
                    // The two parts are summed and inverted: 1 / (0.04472 + 0.00366) ≈ 20.67.
                    var expectedEmoduli = 1.0 / (lowerLayerPart + topLayerPart);
                    // A measured E1 of 31 against the expected 20.67 gives about 1.5. It passes
                    // when this is at least TargetCorrectedEmoduli.
                    var correctedValue = measuredEmoduli / expectedEmoduli;

                    bool passed = correctedValue >= compaction.TargetCorrectedEmoduli;
                    compaction.CompactionValue = correctedValue;
                    compaction.State = passed ? CompactionState.Compacted : CompactionState.NotCompacted;
                }
                await modelProvider.SaveCompaction(compaction);
            }
            return compaction;
        }
    }
}
