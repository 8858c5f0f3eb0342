/*
 * Builds the summary statistics ("aggregations") shown for a project, a session or a location, and
 * the catalogues that say which statistics can be chosen and how each is shown. The Compute*Level
 * methods load stored aggregation definitions from IModelProvider and pass each one to a
 * Compute*Aggregation method. That method walks the data hierarchy to collect numbers, reduces
 * them with Count, Min, Max or Avg, and formats the result through the matching
 * AggregationInputType from a catalogue. The FromUserSettings* methods turn saved settings into
 * display entries without reading data, and the Get*DefaulAggregations methods supply starter
 * settings. Every method is static and no state is shared between calls; each catalogue call
 * builds new lists.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvitra.ViewModels.Common
{
    /// <summary>
    /// Only static methods and a nested descriptor type; the class keeps no fields, so its methods
    /// can be called in any order and from any caller without setup.
    /// </summary>
    public class AggregationUtils
    {
        /// <summary>
        /// Describes one selectable statistic for one input kind: its display texts, the reduction
        /// it stands for, and two formatters that depend on the unit system. Compute*Aggregation
        /// picks the entry whose AggType equals the stored type, then runs ConversionFunc on the
        /// reduced number and LabelFunc on the unit system.
        /// </summary>
        public class AggregationInputType
        {
            /// <summary>
            /// Heading text such as "Max D1" or "Sessions"; the Compute methods and the
            /// FromUserSettings methods both copy it to Aggregation.Label.
            /// </summary>
            public string Label
            {
                get;
                set;
            }

            /// <summary>
            /// Short name of the reduction ("Count", "Min", "Max", "Avg"). Only the
            /// FromUserSettings* methods copy it; the Compute methods do not set SubLabel.
            /// </summary>
            public string SubLabel
            {
                get;
                set;
            }

            /// <summary>
            /// Key used by the lookups: within any one catalogue list each AggType occurs at most
            /// once, so FirstOrDefault on it finds either the single entry or null.
            /// </summary>
            public Model.Settings.AggregationType AggType
            {
                get;
                set;
            }

            /// <summary>
            /// Turns the reduced double into display text for a unit system. Count entries cast to
            /// int and ignore the unit system, so 3.0 becomes "3". Measured entries hand the value
            /// to UnitsUtils converters.
            /// </summary>
            public Func<double, Model.App.UnitSystem, string> ConversionFunc
            {
                get;
                set;
            }

            /// <summary>
            /// Gives the units caption for a unit system. Count entries return an empty string, so
            /// counted values show no unit.
            /// </summary>
            public Func<Model.App.UnitSystem, string> LabelFunc
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Loads the stored aggregation definitions of one project and computes each in turn. Each
        /// await completes before the next starts, so the result has one entry per definition, in
        /// the provider's order. Nothing here sorts by Order.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> ComputeAggregationsProjectLevel(int projectId, IModelProvider modelProvider, Model.App.UnitSystem units)
        {
            var projectAggregations = await modelProvider.GetProjectAggregations (projectId);

            var computed = new List<Model.Settings.Aggregation>();
            // Every definition starts its own walk over the data, so two definitions on the same
            // input query the provider twice.
            foreach (var pa in projectAggregations) {
                var agg = await ComputeProjectAggregation (pa, modelProvider, units);
                computed.Add (agg);
            }

            return computed;
        }

        /// <summary>
        /// Same pattern as the project level, keyed by a session id and using
        /// ComputeSessionAggregation. The local name projectAggregations holds session definitions
        /// here.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> ComputeAggregationsSessionLevel(int sessionId, IModelProvider modelProvider, Model.App.UnitSystem units)
        {
            var projectAggregations = await modelProvider.GetSessionAggregations (sessionId);

            var computed = new List<Model.Settings.Aggregation>();
            // Entries are passed on as returned; the loop itself adds no filtering.
            foreach (var pa in projectAggregations) {
                var agg = await ComputeSessionAggregation (pa, modelProvider, units);
                computed.Add (agg);
            }

            return computed;
        }

        /// <summary>
        /// Same pattern for one location, using ComputeLocationAggregation.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> ComputeAggregationsLocationLevel(int locationId, IModelProvider modelProvider, Model.App.UnitSystem units)
        {
            var projectAggregations = await modelProvider.GetLocationAggregations (locationId);

            var computed = new List<Model.Settings.Aggregation>();
            foreach (var pa in projectAggregations) {
                // Null entries are skipped, so the returned list can be shorter than the list the
                // provider returned.
                if (pa != null) {
                    var agg = await ComputeLocationAggregation(pa, modelProvider, units);
                    computed.Add(agg);
                }
            }

            return computed;
        }

        /// <summary>
        /// Input kinds a user can pick at project level, in display order. Each level lists only
        /// what its Compute method can reach from it: a project reaches sessions, locations, images
        /// and drops; the session list omits Sessions; the location list omits Sessions and
        /// Locations.
        /// </summary>
        public static async Task<List<Model.Settings.AggregationInput>> GetProjectInputTypes()
        {
            var inputTypes = new List<AggregationInput>
            {
                new AggregationInput() { Label = "Sessions", Input = Model.Settings.InputType.Sessions },
                new AggregationInput() { Label = "Locations", Input = Model.Settings.InputType.Locations },
                new AggregationInput() { Label = "Images", Input = Model.Settings.InputType.Images },
                new AggregationInput() { Label = "Drops", Input = Model.Settings.InputType.Drops },
                new AggregationInput() { Label = "D1", Input = Model.Settings.InputType.DropsDeflectionGeo1 },
                new AggregationInput() { Label = "D2", Input = Model.Settings.InputType.DropsDeflectionGeo2 },
                new AggregationInput() { Label = "D3", Input = Model.Settings.InputType.DropsDeflectionGeo3 },
                new AggregationInput() { Label = "E", Input = Model.Settings.InputType.DropsEmoduli }
            };

            // Task.FromResult is already complete, so awaiting it does not yield; the method
            // finishes synchronously despite its Task signature. A new list is built per call, so
            // a caller may change it without affecting later calls.
            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Session-level input kinds: the project list without Sessions, in the same order.
        /// </summary>
        public static async Task<List<Model.Settings.AggregationInput>> GetSessionInputTypes()
        {
            var inputTypes = new List<AggregationInput>
            {
                new AggregationInput() { Label = "Locations", Input = Model.Settings.InputType.Locations },
                new AggregationInput() { Label = "Images", Input = Model.Settings.InputType.Images },
                new AggregationInput() { Label = "Drops", Input = Model.Settings.InputType.Drops },
                new AggregationInput() { Label = "D1", Input = Model.Settings.InputType.DropsDeflectionGeo1 },
                new AggregationInput() { Label = "D2", Input = Model.Settings.InputType.DropsDeflectionGeo2 },
                new AggregationInput() { Label = "D3", Input = Model.Settings.InputType.DropsDeflectionGeo3 },
                new AggregationInput() { Label = "E", Input = Model.Settings.InputType.DropsEmoduli }
            };

            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Location-level input kinds: images, drops and the measured drop values only.
        /// </summary>
        public static async Task<List<Model.Settings.AggregationInput>> GetLocationInputTypes()
        {
            var inputTypes = new List<AggregationInput>
            {
                new AggregationInput() { Label = "Images", Input = Model.Settings.InputType.Images },
                new AggregationInput() { Label = "Drops", Input = Model.Settings.InputType.Drops },
                new AggregationInput() { Label = "D1", Input = Model.Settings.InputType.DropsDeflectionGeo1 },
                new AggregationInput() { Label = "D2", Input = Model.Settings.InputType.DropsDeflectionGeo2 },
                new AggregationInput() { Label = "D3", Input = Model.Settings.InputType.DropsDeflectionGeo3 },
                new AggregationInput() { Label = "E", Input = Model.Settings.InputType.DropsEmoduli }
            };

            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// The two Count statistics that match the project defaults from
        /// GetProjectDefaulAggregations: counting sessions and counting locations, with the same
        /// labels and formatters as the Count entries in GetProjectInputTypes(input).
        /// </summary>
        public static async Task<List<AggregationInputType>> GetProjectDefaultInputTypes()
        {
            var inputTypes = new List<AggregationInputType>
            {
                new AggregationInputType()
                    {
                        // Count formatters truncate the double with an int cast; the unit-system
                        // argument is not used.
                        Label = "Sessions",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    },
                new AggregationInputType()
                    {
                        Label = "Locations",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
            };

            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Starter settings for the project group: count sessions (Order 0), then count locations
        /// (Order 1). appSettingId is stored on each entry as AppSystemId. Both (Input, Type) pairs
        /// are found by GetProjectType, so FromUserSettingsProjectAggregations turns this list into
        /// two display entries.
        /// </summary>
        public static async Task<List<Model.Settings.UserAggregationSettings>> GetProjectDefaulAggregations(int appSettingId)
        {
            var defaultAggregations = new List<Model.Settings.UserAggregationSettings>
            {
                new UserAggregationSettings()
                    {
                        // Colors are fixed indices into AppResources.AppColors.ColorPalette; index
                        // 14 below needs the palette to hold at least 15 colors.
                        Group =  Model.Settings.AggregationGroup.Project,
                        AppSystemId = appSettingId,
                        Input = Model.Settings.InputType.Sessions,
                        Order = 0,
                        Type = Model.Settings.AggregationType.Count,
                        Color = AppResources.AppColors.ColorPalette[9]
                    },
                new UserAggregationSettings()
                    {
                        Group =  Model.Settings.AggregationGroup.Project,
                        AppSystemId = appSettingId,
                        Input = Model.Settings.InputType.Locations,
                        Order = 1,
                        Type = Model.Settings.AggregationType.Count,
                        Color = AppResources.AppColors.ColorPalette[14]
                    }
            };

            return await Task.FromResult(defaultAggregations);
        }

        /// <summary>
        /// Starter settings for the session group: count locations (Order 0), then count drops
        /// (Order 1). GetSessionType finds both pairs, so both survive conversion to display
        /// entries.
        /// </summary>
        public static async Task<List<Model.Settings.UserAggregationSettings>> GetSessionDefaulAggregations(int appSettingId)
        {
            var defaultAggregations = new List<Model.Settings.UserAggregationSettings>
            {
                new UserAggregationSettings()
                    {
                        // Palette indices 7 and 8 give the two session defaults their colors.
                        Group =  Model.Settings.AggregationGroup.Session,
                        AppSystemId = appSettingId,
                        Input = Model.Settings.InputType.Locations,
                        Order = 0,
                        Type = Model.Settings.AggregationType.Count,
                        Color = AppResources.AppColors.ColorPalette[7]
                    },
                new UserAggregationSettings()
                    {
                        Group =  Model.Settings.AggregationGroup.Session,
                        AppSystemId = appSettingId,
                        Input = Model.Settings.InputType.Drops,
                        Order = 1,
                        Type = Model.Settings.AggregationType.Count,
                        Color = AppResources.AppColors.ColorPalette[8]
                   }
             };

            return await Task.FromResult(defaultAggregations);
        }

        /// <summary>
        /// Starter settings for the location group: count drops (Order 0), then count images (Order
        /// 1); GetLocationType finds both pairs.
        /// </summary>
        public static async Task<List<Model.Settings.UserAggregationSettings>> GetLocationDefaulAggregations(int appSettingId)
        {
            var defaultAggregations = new List<Model.Settings.UserAggregationSettings>
            {
                new UserAggregationSettings()
                {
                    // Palette indices 6 and 1 give the two location defaults their colors.
                    Group =  Model.Settings.AggregationGroup.Location,
                    AppSystemId = appSettingId,
                    Input = Model.Settings.InputType.Drops,
                    Order = 0,
                    Type = Model.Settings.AggregationType.Count,
                    Color = AppResources.AppColors.ColorPalette[6]
                },
                new UserAggregationSettings()
                {
                    Group =  Model.Settings.AggregationGroup.Location,
                    AppSystemId = appSettingId,
                    Input = Model.Settings.InputType.Images,
                    Order = 1,
                    Type = Model.Settings.AggregationType.Count,
                    Color = AppResources.AppColors.ColorPalette[1]
                }
            };

            return await Task.FromResult(defaultAggregations);
        }

        /// <summary>
        /// Catalogue of the statistics allowed for one input kind at project level. The if blocks
        /// are independent but each tests a different value, so at most one replaces the empty
        /// starting list. An input with no block, such as any value not listed here, yields an
        /// empty list and every lookup on it returns null. Counted inputs offer only Count;
        /// measured inputs offer Min, Max and Avg and no Count.
        /// </summary>
        public static async Task<List<AggregationInputType>> GetProjectInputTypes(Model.Settings.InputType input)
        {
            var inputTypes = new List<AggregationInputType>();

            // Sessions can only be counted; an Avg or Min setting on Sessions finds no entry.
            if (input == Model.Settings.InputType.Sessions)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Sessions",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }
            
            // Locations, like Sessions, offer only a Count entry.
            if (input == Model.Settings.InputType.Locations)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Locations",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
						ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            // Drops as a plain input are only counted; their measured values come through the
            // Deflection and Emoduli inputs below.
            if (input == Model.Settings.InputType.Drops)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Drops",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
						ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            // Images offer only a Count entry.
            if (input == Model.Settings.InputType.Images)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Images",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
						ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            // Deflection entries call UnitsUtils.DeflectionConvert with the extra argument "N2" in
            // this project-level catalogue. The session and location catalogues call the
            // two-argument form. The label comes from UnitsUtils.DeflectionLabel for the chosen
            // unit system.
            if (input == Model.Settings.InputType.DropsDeflectionGeo1)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D1",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D1",
                        SubLabel = "Max",
                        AggType = Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D1",
                        SubLabel = "Avg",
                        AggType = Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            // Second deflection input, same three reductions and formatters as D1.
            if (input == Model.Settings.InputType.DropsDeflectionGeo2)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D2",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "MAx D2",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D2",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            // Third deflection input, same three reductions and formatters as D1.
            if (input == Model.Settings.InputType.DropsDeflectionGeo3)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D3",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D3",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = (a) => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D3",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b, "N2"),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            // Modulus values go through the MPa pressure converter and its label instead of the
            // deflection helpers, also with "N2" here.
            if (input == Model.Settings.InputType.DropsEmoduli)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min E",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b, "N2"),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max E",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b, "N2"),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg E",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b, "N2"),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    }
                };
            }

            // When no block matched, this returns the empty list created at the start, never null,
            // so callers can run FirstOrDefault on it directly.
            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Resolves one (input, type) pair to its project catalogue entry, or null when that input
        /// has no entry with that AggType. For example, Sessions with Avg gives null and Drops with
        /// Count gives the "Drops" entry.
        /// </summary>
        public static async Task<AggregationInputType> GetProjectType(Model.Settings.InputType input, Model.Settings.AggregationType type)
        {
            var intputs = await GetProjectInputTypes(input);
            return intputs.FirstOrDefault(i => i.AggType == type);
        }

        /// <summary>
        /// Same lookup on the session catalogue. There Sessions has no block, so any pair with
        /// input Sessions yields null.
        /// </summary>
        public static async Task<AggregationInputType> GetSessionType(Model.Settings.InputType input, Model.Settings.AggregationType type)
        {
            var inputs = await GetSessionInputTypes(input);
            return inputs.FirstOrDefault(i => i.AggType == type);
        }

        /// <summary>
        /// Same lookup on the location catalogue, which has no Sessions or Locations blocks, so
        /// pairs on those inputs yield null.
        /// </summary>
        public static async Task<AggregationInputType> GetLocationType(Model.Settings.InputType input, Model.Settings.AggregationType type)
        {
            var inputs = await GetLocationInputTypes(input);
            return inputs.FirstOrDefault(i => i.AggType == type);
        }

        /// <summary>
        /// Session-level catalogue: the same blocks as the project catalogue except Sessions. Its
        /// deflection and modulus converters are called without a format argument.
        /// </summary>
        public static async Task<List<AggregationInputType>> GetSessionInputTypes(Model.Settings.InputType input)
        {
            var inputTypes = new List<AggregationInputType>();

            // Locations can only be counted at session level.
            if (input == Model.Settings.InputType.Locations)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Locations",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            if (input == Model.Settings.InputType.Drops)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Drops",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            if (input == Model.Settings.InputType.Images)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Images",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            // Deflection statistics for a session: Min, Max and Avg of the collected values,
            // converted with the two-argument DeflectionConvert.
            if (input == Model.Settings.InputType.DropsDeflectionGeo1)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D1",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D1",
                        SubLabel = "Max",
                        AggType = Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D1",
                        SubLabel = "Avg",
                        AggType = Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            if (input == Model.Settings.InputType.DropsDeflectionGeo2)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D2",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "MAx D2",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D2",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            if (input == Model.Settings.InputType.DropsDeflectionGeo3)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D3",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D3",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D3",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            // Modulus statistics for a session, using the MPa converter and label.
            if (input == Model.Settings.InputType.DropsEmoduli)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min E",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max E",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg E",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    }
                };
            }
   
            // An input with no block returns the empty list, so GetSessionType then yields null.
            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Location-level catalogue: images and drops are counted, while deflection and modulus
        /// inputs offer Min, Max and Avg. Sessions and Locations have no block and fall through to
        /// the empty list.
        /// </summary>
        public static async Task<List<AggregationInputType>> GetLocationInputTypes(Model.Settings.InputType input)
        {
            var inputTypes = new List<AggregationInputType>();

            if (input == Model.Settings.InputType.Drops)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Drops",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            if (input == Model.Settings.InputType.Images)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Images",
                        SubLabel = "Count",
                        AggType = Model.Settings.AggregationType.Count,
                        ConversionFunc = (a, b) => ((int)a).ToString(),
                        LabelFunc = (h) => ""
                    }
                };
            }

            // Deflection statistics for a location use the same two-argument converters as the
            // session catalogue.
            if (input == Model.Settings.InputType.DropsDeflectionGeo1)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D1",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D1",
                        SubLabel = "Max",
                        AggType = Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D1",
                        SubLabel = "Avg",
                        AggType = Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            if (input == Model.Settings.InputType.DropsDeflectionGeo2)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D2",
                        SubLabel = "Min",
                        AggType = Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "MAx D2",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D2",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            if (input == Model.Settings.InputType.DropsDeflectionGeo3)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min D3",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max D3",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg D3",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.DeflectionConvert(a, b),
                        LabelFunc = a => UnitsUtils.DeflectionLabel(a)
                    }
                };
            }

            // Modulus statistics for a location, using the MPa converter and label.
            if (input == Model.Settings.InputType.DropsEmoduli)
            {
                inputTypes = new List<AggregationInputType>
                {
                    new AggregationInputType()
                    {
                        Label = "Min E",
                        SubLabel = "Min",
                        AggType =  Model.Settings.AggregationType.Min,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Max E",
                        SubLabel = "Max",
                        AggType =  Model.Settings.AggregationType.Max,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    },
                    new AggregationInputType()
                    {
                        Label = "Avg E",
                        SubLabel = "Avg",
                        AggType =  Model.Settings.AggregationType.Avg,
                        ConversionFunc = (a, b) => UnitsUtils.PressureMpaConvert(a, b),
                        LabelFunc = (a) => UnitsUtils.PressureMpaLabel(a)
                    }
                };
            }
   
            return await Task.FromResult(inputTypes);
        }

        /// <summary>
        /// Builds display entries from saved project settings without reading any measured data.
        /// Value is the literal text "Value", while labels and units come from the catalogue entry.
        /// Settings whose (Input, Type) pair has no entry are dropped silently. A null settings
        /// list throws when the foreach starts.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> FromUserSettingsProjectAggregations(List<Model.Settings.UserAggregationSettings> settings, Model.App.UnitSystem units)
        {
            var ret = new List<Model.Settings.Aggregation>();

            foreach (var set in settings) {
                // Resolved per setting; each call rebuilds the catalogue list for that input.
                var inputType = await GetProjectType (set.Input, set.Type);
                if (inputType != null) {
                    // UnitsLabel is computed now for the given unit system and stored as text, so
                    // another unit system needs the list rebuilt. DbId links the entry back to its
                    // settings row.
                    var agg = new Model.Settings.Aggregation () {
                        Color = set.Color,
                        Order = set.Order,
                        Label = inputType.Label,
                        SubLabel = inputType.SubLabel,
                        Value = "Value",
                        UnitsLabel = inputType.LabelFunc.Invoke(units),
                        DbId = set.UserAggregationSettingsId
                    };

                    ret.Add (agg);
                }
            }

            // OrderBy is a stable sort: settings with Orders 1, 0, 1 come out as the 0 entry
            // first, then the two 1 entries in their input order.
            return ret.OrderBy (i => i.Order).ToList ();
        }

        /// <summary>
        /// Session version of the settings conversion: the same steps as the project version, but
        /// pairs are resolved against the session catalogue, so Sessions inputs are dropped.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> FromUserSettingsSessionAggregations(List<Model.Settings.UserAggregationSettings> settings, Model.App.UnitSystem units)
        {
            var ret = new List<Model.Settings.Aggregation>();

            foreach (var set in settings) {
                // Null from GetSessionType means this setting produces no entry.
                var inputType = await GetSessionType (set.Input, set.Type);
                if (inputType != null) {
                    var agg = new Model.Settings.Aggregation () {
                        Color = set.Color,
                        Order = set.Order,
                        Label = inputType.Label,
                        SubLabel = inputType.SubLabel,
                        Value = "Value",
                        UnitsLabel = inputType.LabelFunc.Invoke(units),
                        DbId = set.UserAggregationSettingsId
                    };

                    ret.Add (agg);
                }
            }

            return ret.OrderBy (i => i.Order).ToList ();
        }

        /// <summary>
        /// Location version of the settings conversion; pairs resolve against the location
        /// catalogue, so Sessions and Locations inputs are dropped.
        /// </summary>
        public static async Task<List<Model.Settings.Aggregation>> FromUserSettingsLocationAggregations(List<Model.Settings.UserAggregationSettings> settings, Model.App.UnitSystem units)
        {
            var ret = new List<Model.Settings.Aggregation>();

            foreach (var set in settings) {
                // Null from GetLocationType means this setting produces no entry.
                var inputType = await GetLocationType (set.Input, set.Type);
                if (inputType != null) {
                    var agg = new Model.Settings.Aggregation () {
                        Color = set.Color,
                        Order = set.Order,
                        Label = inputType.Label,
                        SubLabel = inputType.SubLabel,
                        Value = "Value",
                        UnitsLabel = inputType.LabelFunc.Invoke(units),
                        DbId = set.UserAggregationSettingsId
                    };
                    ret.Add (agg);
                }
            }

            // Sorted by Order as in the project version, keeping input order among equal values.
            return ret.OrderBy (i => i.Order).ToList ();
        }

        /// <summary>
        /// Computes one project statistic in four steps. It chooses a reduction from pa.Type,
        /// collects a flat list of doubles by walking sessions, locations and their files or drops,
        /// reduces the list, and formats it with the catalogue entry for pa.Input and pa.Type.
        /// Order, Color and DbId are copied from pa before any data is read, so they are set even
        /// when no value is produced.
        /// </summary>
        public static async Task<Model.Settings.Aggregation> ComputeProjectAggregation(Model.Project.ProjectAggregation pa, IModelProvider modelProvider, Ralvitra.Model.App.UnitSystem units)
        {
            var aggregation = new Model.Settings.Aggregation()
            {
                Order = pa.Order,
                Color = pa.Color,
                DbId = pa.ProjectAggregationId
            };

            // Each reduction below returns 0 on an empty list. Enumerable.Average, Min and Max
            // throw InvalidOperationException on an empty sequence, so a project with no drops
            // shows 0 instead of failing.
            Func<List<double>, double> aggFunciton = k => k.Average();
            switch (pa.Type)
            {
                case (Model.Settings.AggregationType.Avg):
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
                case (Model.Settings.AggregationType.Min):
                    aggFunciton = (k) => k.Any() ? k.Min() : 0;
                    break;
                case (Model.Settings.AggregationType.Max):
                    aggFunciton = (k) => k.Any() ? k.Max() : 0;
                    break;
                // Counted inputs add one 1 per item, so the list length is the count: 4 drops give
                // [1, 1, 1, 1] and a result of 4.
                case (Model.Settings.AggregationType.Count):
                    aggFunciton = (k) => k.Any() ? k.Count() : 0;
                    break;
                // Any other type falls back to the average; whether a value is written still
                // depends on the catalogue lookup after the walk.
                default:
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
            }

            // The data is read from the project that the aggregation belongs to.
            var appSettings = await modelProvider.GetApplicationSettings ();
            var projectId = pa.ProjectId;
            
            // The catalogue is loaded before the walk; the walk runs whether or not it holds an
            // entry for pa.Type.
            var allowedFunctions = await GetProjectInputTypes (pa.Input);
            var data = new List<double> ();
            // One 1 per session of the project.
            if (pa.Input == Model.Settings.InputType.Sessions) {
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    data.Add (1);
                }
            } else if (pa.Input == Model.Settings.InputType.Locations) {
                // Counting locations takes one provider call for the session list plus one per
                // session.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        data.Add (1);
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.Images) {
                // Images need three levels: sessions, their locations, then the files of each
                // location, with one 1 per returned file. Provider calls are 1 + sessions +
                // locations; for 2 sessions holding 3 and 1 locations that is 1 + 2 + 4 = 7.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var imagesIds = await modelProvider.GetRalvitraLocationFiles (l.RalvitraLocationId);
                        foreach (var id in imagesIds) {
                            data.Add (1);
                        }
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.Drops) {
                // Drops are counted the same way as images, with one 1 per drop returned for each
                // location.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                        foreach (var id in drops) {
                            data.Add (1);
                        }
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.DropsEmoduli) {
                // Every drop's E1 goes into one flat list, so Avg weighs each drop equally, not
                // each location. Drops [1, 1] at one location and [4] at another average to 2, not
                // the 2.5 of the per-location means.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                        data.AddRange (drops.Select (i => i.E1));
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo1) {
                // Same walk as the modulus branch, collecting PeakD1 from every drop.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                        data.AddRange (drops.Select (i => i.PeakD1));
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo2) {
                // Same walk, collecting PeakD2.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                        data.AddRange (drops.Select (i => i.PeakD2));
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo3) {
                // Same walk, collecting PeakD3.
                var sessions = await modelProvider.GetRalvitraSessions (projectId);
                foreach (var s in sessions) {
                    var locs = await modelProvider.GetRalvitraLocations (s.RalvitraSessionId);
                    foreach (var l in locs) {
                        var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                        data.AddRange (drops.Select (i => i.PeakD3));
                    }
                }
            }

            // When no entry matches, for instance Avg on a counted input, Label, Value and
            // UnitsLabel are not assigned here and the reduced number is never computed.
            var agg = allowedFunctions.FirstOrDefault (k => k.AggType == pa.Type);
            if (agg != null) {
                // Example: Max over PeakD1 values [0.12, 0.30, 0.18] gives 0.30, which
                // ConversionFunc then formats for the unit system and LabelFunc captions.
                var number = aggFunciton.Invoke (data);
                var str = agg.ConversionFunc.Invoke (number, units);
                var lab = agg.LabelFunc.Invoke (units);
                aggregation.Label = agg.Label;
                aggregation.Value = str;
                aggregation.UnitsLabel = lab;
            }

            return aggregation;
        }

        /// <summary>
        /// Session version of the same steps. The walk starts at pa.SessionId, so every branch has
        /// one less level of nesting than at project level, and there is no branch for Sessions as
        /// input.
        /// </summary>
        public static async Task<Model.Settings.Aggregation> ComputeSessionAggregation(Model.Session.SessionAggregation pa, IModelProvider modelProvider, Ralvitra.Model.App.UnitSystem units)
        {
            var aggregation = new Model.Settings.Aggregation()
            {
                Order = pa.Order,
                Color = pa.Color,
                DbId= pa.SessionAggregationId
            };

            // Same reduction choice as at project level: each reduction returns 0 on an empty
            // list.
            Func<List<double>, double> aggFunciton = k => k.Average();
            switch (pa.Type)
            {
                case (Model.Settings.AggregationType.Avg):
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
                case (Model.Settings.AggregationType.Min):
                    aggFunciton = (k) => k.Any() ? k.Min() : 0;
                    break;
                case (Model.Settings.AggregationType.Max):
                    aggFunciton = (k) => k.Any() ? k.Max() : 0;
                    break;
                case (Model.Settings.AggregationType.Count):
                    aggFunciton = (k) => k.Any() ? k.Count() : 0;
                    break;
                default:
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
            }

            // GetValueOrDefault turns a missing LastProjectId into 0.
            var appSettings = await modelProvider.GetApplicationSettings ();
            var projectId = appSettings.LastProjectId.GetValueOrDefault ();

            // Looks up formatting in the project-level catalogue, so deflection and modulus values
            // here are converted with the "N2" argument.
            var allowedFunctions = await GetProjectInputTypes (pa.Input);
            var data = new List<double> ();
            // One 1 per location of the session.
            if (pa.Input == Model.Settings.InputType.Locations) {
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    data.Add (1);
                }
            } else if (pa.Input == Model.Settings.InputType.Images) {
                // Images: one call for the locations, then one file query per location.
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var imagesIds = await modelProvider.GetRalvitraLocationFiles (l.RalvitraLocationId);
                    foreach (var id in imagesIds) {
                        data.Add (1);
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.Drops) {
                // Drops: one call for the locations, then one drop query per location, adding one
                // 1 per drop.
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                    foreach (var id in drops) {
                        data.Add (1);
                    }
                }
            } else if (pa.Input == Model.Settings.InputType.DropsEmoduli) {
                // Modulus values of all drops in all locations are pooled into one list before
                // reducing.
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                    data.AddRange (drops.Select (i => i.E1));
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo1) {
                // PeakD1 of every drop in the session's locations, pooled the same way.
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                    data.AddRange (drops.Select (i => i.PeakD1));
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo2) {
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                    data.AddRange (drops.Select (i => i.PeakD2));
                }
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo3) {
                var locs = await modelProvider.GetRalvitraLocations (pa.SessionId);
                foreach (var l in locs) {
                    var drops = await modelProvider.GetRalvitraDrops (l.RalvitraLocationId);
                    data.AddRange (drops.Select (i => i.PeakD3));
                }
            }

            // Same final step as at project level: with no matching entry only Order, Color and
            // DbId are set on the result.
            var agg = allowedFunctions.FirstOrDefault (k => k.AggType == pa.Type);
            if (agg != null) {
                var number = aggFunciton.Invoke (data);
                var str = agg.ConversionFunc.Invoke (number, units);
                var lab = agg.LabelFunc.Invoke (units);
                aggregation.Label = agg.Label;
                aggregation.Value = str;
                aggregation.UnitsLabel = lab;
            }

            return aggregation;
        }

        /// <summary>
        /// Location version of the same steps. The data sits directly under pa.LocationId, so each
        /// branch makes one provider call and no loops over sessions or locations are needed.
        /// </summary>
        public static async Task<Model.Settings.Aggregation> ComputeLocationAggregation(Model.Location.LocationAggregation pa, IModelProvider modelProvider, Ralvitra.Model.App.UnitSystem units)
        {
            var aggregation = new Model.Settings.Aggregation()
            {
                Order = pa.Order,
                Color = pa.Color,
                DbId = pa.LocationAggregationId
            };

            // Same reduction choice as the other levels, with 0 on an empty list.
            Func<List<double>, double> aggFunciton = k => k.Average();
            switch (pa.Type)
            {
                case (Model.Settings.AggregationType.Avg):
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
                case (Model.Settings.AggregationType.Min):
                    aggFunciton = (k) => k.Any() ? k.Min() : 0;
                    break;
                case (Model.Settings.AggregationType.Max):
                    aggFunciton = (k) => k.Any() ? k.Max() : 0;
                    break;
                case (Model.Settings.AggregationType.Count):
                    aggFunciton = (k) => k.Any() ? k.Count() : 0;
                    break;
                default:
                    aggFunciton = k => k.Any() ? k.Average() : 0;
                    break;
            }

            // Application settings are read as at session level; a missing LastProjectId becomes
            // 0.
            var appSettings = await modelProvider.GetApplicationSettings();
            var projectId = appSettings.LastProjectId.GetValueOrDefault();

            // Formatting again comes from the project-level catalogue, with its "N2" converters.
            var allowedFunctions = await GetProjectInputTypes (pa.Input);
            var data = new List<double>();
            // One 1 per file returned for the location.
            if (pa.Input == Model.Settings.InputType.Images) {
                var imagesIds = await modelProvider.GetRalvitraLocationFiles (pa.LocationId);
                foreach (var id in imagesIds) {
                    data.Add (1);
                }
            } else if (pa.Input == Model.Settings.InputType.Drops) {
                    // One 1 per drop of the location.
                    var drops = await modelProvider.GetRalvitraDrops (pa.LocationId);
                    foreach (var id in drops) {
                        data.Add (1);
                    }
            } else if (pa.Input == Model.Settings.InputType.DropsEmoduli)  {
                    // E1 of each drop at this location; with no drops the list stays empty and the
                    // reduction gives 0.
                    var drops = await modelProvider.GetRalvitraDrops (pa.LocationId);
                    data.AddRange (drops.Select (i => i.E1));
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo1)  {
                    // PeakD1 of each drop at this location.
                    var drops = await modelProvider.GetRalvitraDrops (pa.LocationId);
                    data.AddRange (drops.Select (i => i.PeakD1));
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo2) {
                    var drops = await modelProvider.GetRalvitraDrops(pa.LocationId);
                    data.AddRange (drops.Select (i => i.PeakD2));
            } else if (pa.Input == Model.Settings.InputType.DropsDeflectionGeo3) {
                    var drops = await modelProvider.GetRalvitraDrops (pa.LocationId);
                    data.AddRange (drops.Select (i => i.PeakD3));
            }

            // Same final step: formatting runs only when the catalogue has an entry for pa.Type.
            var agg = allowedFunctions.FirstOrDefault (k => k.AggType == pa.Type);
            if (agg != null) {
                var number = aggFunciton.Invoke (data);
                var str = agg.ConversionFunc.Invoke (number, units);
                var lab = agg.LabelFunc.Invoke (units);
                aggregation.Label = agg.Label;
                aggregation.Value = str;
                aggregation.UnitsLabel = lab;
            }

            return aggregation;
        }
    }
}
