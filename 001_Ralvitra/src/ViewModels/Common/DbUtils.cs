/*
 * Prepares the local database on first run and fills it with one sample project. SetupDb creates
 * the AppSystem row and then each missing settings row. It records each new id back on the
 * AppSystem and registers the row with the model provider. It then seeds default aggregation
 * templates when none exist. AddDemoProject builds a project, session and location chain. It
 * copies the project, session and location templates onto each level, creates the location's
 * compactions and stores drops from the bundled raw and calibration data.
 */
using Ralvitra.AppResources;
using Ralvitra.Model.App;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DemoDataService;
using Ralvitra.Services.DeviceBluetoothLe;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Common
{
    public static class DbUtils
    {
        /// <summary>
        /// Runs the setup steps only when dbModel reports the database as not initialized. Both
        /// return paths give true, so the result never signals a failed setup; failures surface as
        /// exceptions.
        /// </summary>
        public static async Task<bool> SetupDb(IDatabaseStructureModel dbModel, 
                                                IModelProvider modelProvider,
                                                bool forceReset = false)
        {
            // Projects are cleaned before the initialized check. A forced reset on an initialized
            // database therefore removes projects but does not rerun the setup below.
            if(forceReset)
            {
                await ProjectUtils.CleanupProjects(modelProvider);
            }
            var initialized = await dbModel.DatabaseInitialized();
            if (!initialized)
            {
                await modelProvider.InitPrivateDatabase();
                var v = AppConfiguration.SqlVersion;

                var appState = await modelProvider.GetApllicationInformation();
                // The AppSystem must exist before any settings row, because each one is created
                // with its AppSystemId.
                if (appState == null)
                {
                    appState = new AppSystem()
                    {
                        SqlVersion = v,
                    };
                    await modelProvider.CreateAppSystem(appState);
                    modelProvider.SetApllicationInformation(appState);
                }

                // GetValueOrDefault makes a null id and an id of 0 both count as missing. The same
                // test guards each of the four settings blocks, so a rerun fills in only the ones
                // still absent.
                if (appState.AppSettingsId.GetValueOrDefault() == 0)
                {
                    var appset = new AppSettings()
                    {
                        AppSystemId = appState.AppSystemId
                    };
                    await modelProvider.CreateAppSettings(appset);
                    // The new id is read only after CreateAppSettings has run. It is saved on the
                    // AppSystem right away, so each block persists its link before the next block
                    // starts.
                    appState.AppSettingsId = appset.AppSettingsId;
                    await modelProvider.SaveAppSystem(appState);
                    modelProvider.SetApplicationSettings(appset);
                }

                if (appState.DeviceSettingsId.GetValueOrDefault() == 0)
                {
                    var appset = new UserDeviceSettings()
                    {
                        AppSystemId = appState.AppSystemId,
                    };
                    await modelProvider.CreateRalvitraUserDeviceSettings(appset);
                    appState.DeviceSettingsId = appset.UserDeviceSettingsId;
                    await modelProvider.SaveAppSystem(appState);
                    modelProvider.SetUserDeviceSettings(appset);
                }

                if (appState.CompactionSettingsId.GetValueOrDefault() == 0)
                {
                    // The default thresholds become the source that MakeCompactions copies into
                    // each new compaction.
                    var appset = new UserCompactionSettings()
                    {
                        AppSystemId = appState.AppSystemId,
                        TargetEmoduli = 50,
                        TargetPercentageEmoduli = 0.95,
                        EmoduliComparison = CompactionComparisonType.MoreOrEqual,

                        TargetDeflection = 2.0,
                        TargetPercentageDeflection = 1.1,
                        DeflectionComparison = CompactionComparisonType.LessOrEqual,

                        TargetPercentageDeltaDeflection = 3.0,
                        DeltaDeflectionComparison = CompactionComparisonType.LessOrEqual
                    };
                    await modelProvider.CreateRalvitraUserCompactionSettings(appset);
                    appState.CompactionSettingsId = appset.UserCompactionSettingsId;
                    await modelProvider.SaveAppSystem(appState);
                    modelProvider.SetCompactionSettings(appset);
                }

                if (appState.CalculationSettingsId.GetValueOrDefault() == 0)
                {
                    var appset = new UserCalculationSettings()
                    {
                        AppSystemId = appState.AppSystemId,
                        Calculation = CalculationType.Field,
                        FieldPoissonsRatio = 0.35,
                        FieldStressDistribution = 2.0,
                        LabPoissonsRatio = 0.35,
                        LabMoldHight = 114.0,
                    };
                    await modelProvider.CreateRalvitraUserCalculationSettings(appset);
                    appState.CalculationSettingsId = appset.UserCalculationSettingsId;
                    await modelProvider.SaveAppSystem(appState);
                    modelProvider.SetCalculationSettings(appset);
                }

                // Defaults are seeded only when the AppSystem has no aggregation settings at all.
                // A partial set is left as it is.
                var userAggregations = await modelProvider.GetUserAggregationSettingsList(appState.AppSystemId); 

                List<UserAggregationSettings> aggregationSettings = userAggregations.ToList();
                if (!aggregationSettings.Any())
                {
                    // Project, session and location defaults are created in that order. Each group
                    // is read back by its Group value in AddDemoProject.
                    List<UserAggregationSettings> projectDefaults = await AggregationUtils.GetProjectDefaulAggregations(appState.AppSystemId);
                    foreach (var prjAgg in projectDefaults)
                    {
                        await modelProvider.CreateUserAggregationSettings(prjAgg);
                        aggregationSettings.Add(prjAgg);
                    }

                    List<UserAggregationSettings> sessionDefaults = await AggregationUtils.GetSessionDefaulAggregations(appState.AppSystemId);
                    foreach (var sessionAgg in sessionDefaults)
                    {
                        await modelProvider.CreateUserAggregationSettings(sessionAgg);
                        aggregationSettings.Add(sessionAgg);
                    }

                    List<UserAggregationSettings> locationDefaults = await AggregationUtils.GetLocationDefaulAggregations(appState.AppSystemId);
                    foreach (var locAgg in locationDefaults)
                    {
                        await modelProvider.CreateUserAggregationSettings(locAgg);
                        aggregationSettings.Add(locAgg);
                    }
                }

                return true;
            }
            return initialized;
        }

        /// <summary>
        /// Creates a project, session and location, each linked to the id of the one created before
        /// it. It then adds compactions and drops for the location. The result is the AND of the
        /// three Create calls. If an exception is thrown, it is reported and the method returns the
        /// value overallState held at that point.
        /// </summary>
        public static async Task<bool> AddDemoProject(IModelProvider modelProvider)
        {
            bool overallState = true;
            try
            {
                var project = new Model.Project.Project()
                {
                    Name = "Evredor Office Project",
                    Description = "Verification Project of Devices",

                    ProjectStart = DateTime.UtcNow,
                    ProjectEnd = DateTime.UtcNow.AddMonths(3)
                };
                var state = await modelProvider.CreateRalvitraProject(project);
                // A false result is recorded but does not stop the steps that follow.
                overallState = overallState && state;

                var userSystem = await modelProvider.GetApplicationSettings();
                // The new project becomes the last project in the application settings.
                userSystem.LastProjectId = project.RalvitraProjectId;
                await modelProvider.SaveAppSettings(userSystem);


                var userAggregationSettings = await modelProvider.GetUserAggregationSettingsList(userSystem.AppSystemId);
                var aggeregationSettingsList = userAggregationSettings.ToList();
                // Only the Project-group templates are copied here. Each one becomes a
                // ProjectAggregation carrying the template's Color, Order, Input and Type.
                var projectAggSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Project).ToList();
                if (projectAggSettings.Any())
                {
                    foreach (var userAgg in projectAggSettings)
                    {
                        var prjAgg = new Model.Project.ProjectAggregation()
                        {
                            Color = userAgg.Color,
                            Order = userAgg.Order,
                            Input = userAgg.Input,
                            Type = userAgg.Type,
                            ProjectId = project.RalvitraProjectId
                        };
                        await modelProvider.CreateProjectAggregation(prjAgg);
                    }
                }


                var session = new Model.Session.RalvitraSession()
                {
                    Name = "Evredor Office",
                    Description = "First floor SWD and Workshop",
                    ProjectId = project.RalvitraProjectId,
                    SessionStart = DateTime.UtcNow
                };

                // The session needs RalvitraProjectId, which is only read after
                // CreateRalvitraProject has run.
                state = await modelProvider.CreateRalvitraSession(session);
                overallState = overallState && state;

                // Session-group templates come from the same list loaded once above, so settings
                // are not reloaded for each level.
                var sessionAggSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Session).ToList();
                if (sessionAggSettings.Any())
                {
                    foreach (var userAgg in sessionAggSettings)
                    {
                        var sessAgg = new Model.Session.SessionAggregation()
                        {
                            Color = userAgg.Color,
                            Order = userAgg.Order,
                            Input = userAgg.Input,
                            Type = userAgg.Type,
                            SessionId = session.RalvitraSessionId
                        };
                        await modelProvider.CreateSessionAggregation(sessAgg);
                    }
                }

                var loc = new Model.Location.RalvitraLocation()
                {
                    Name = "First Floor SW Department",
                    Description = "Base drops validation",
                    SoilMoistureContent = 0.05,
                    TemperatureAir = 22.3,
                    TemperatureMaterial = 18.6,
                    TemperatureSurface = 18.9,

                    LocationStart = DateTime.UtcNow.AddMinutes(6),
                    Latitude = 55.737069809,
                    Longitude = 12.4871743164,
                    Altitude = 0.0,
                    RalvitraSessionId = session.RalvitraSessionId,
                    EnableCompaction = true
                };

                state = await modelProvider.CreateRalvitraLocation(loc);
                overallState = overallState && state;

                await modelProvider.GetAppSystem();

                var locationAggSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Location).ToList();
                if (locationAggSettings.Any())
                {
                    foreach (var userAgg in locationAggSettings)
                    {
                        var locAgg = new Model.Location.LocationAggregation()
                        {
                            Color = userAgg.Color,
                            Order = userAgg.Order,
                            Input = userAgg.Input,
                            Type = userAgg.Type,
                            LocationId = loc.RalvitraLocationId
                        };
                        await modelProvider.CreateLocationAggregation(locAgg);
                    }
                }

                // Compactions must exist before drops are stored, so the location has records for
                // the averaging step after the loop to work with.
                await CompactionUtils.MakeCompactions(loc.RalvitraLocationId, modelProvider);

                await modelProvider.GetDeviceSettings();
                await modelProvider.GetCalculationSettings();
                // DropRawData and CalibrationRawData are paired by position: entry i of each
                // belongs to the same drop, and i is also passed on to StoreDemoDrop.
                for (int i = 0; i < DemoData.DropRawData.Count; ++i)
                {
                    var raw = DemoData.DropRawData[i];
                    var calibRaw = DemoData.CalibrationRawData[i];
                    var extractedMeasurment = Ralvitra.Services.DeviceBluetoothLe.Calibration.CalibrationCalculation.ExtractMeasurment(raw, 0.25);

                    // An extraction that returns null skips this drop, and the loop moves on to
                    // the next pair.
                    if (extractedMeasurment == null)
                        continue;

                    var cal = Calibration.GetCalibration(calibRaw);

                    await DropUtils.StoreDemoDrop(modelProvider, loc.RalvitraLocationId, i, extractedMeasurment, cal);
                }
                // Runs once after all drops are stored, so the averages cover every stored drop.
                await DropUtils.UpdateLocationAverages(modelProvider, loc.RalvitraLocationId);
            }
            catch (Exception e)
            {
                // The exception is reported through Crashes.TrackError and not rethrown, so
                // callers see only the boolean result.
                Crashes.TrackError(e);
            }
            return overallState;
        }

    }




}
