/*
 * Two xUnit tests for statistic cards. The first drives the running app through Host at the
 * project, then session, then location overview, each opened inside the one before, and runs the
 * same card script on each. The second seeds a fresh database and checks the text AggregationUtils
 * produces for each level and unit system. Both lean on process-wide environment variables, HOME
 * through TempHome and RALVITRA_GPS, which Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Launcher;
using Ralvitra.Model.App;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using Ralvitra.ViewModels.Location;
using Ralvitra.ViewModels.Project;
using Ralvitra.ViewModels.Sessions;
using Xunit;
using static Ralvitra.Tests.ProjectsSessionsLocationsTests;

namespace Ralvitra.Tests
{
    /// <summary>
    /// The statistic cards of projects, sessions and locations, and the values AggregationUtils
    /// computes for them from the stored drops.
    /// </summary>
    public class StatisticCardsTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the test class instance after each test, so a RALVITRA_GPS value set
        /// during one test does not reach the next.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("RALVITRA_GPS", null);

        /// <summary>
        /// On the overview on screen: adds a "Max D1" card coloured from the colour picker, moves
        /// it, deletes the first default card and resets the cards to the defaults. beforeReturn runs
        /// before each return to the overview.
        /// </summary>
        private static void CustomiseCards(Host h, Func<IEnumerable<Aggregation>> cards, string add, string reset, string[] defaults, Action beforeReturn)
        {
            h.Tap(add);
            See(h, "Create Statistics Pane");
            h.Pick("Statistic Input", "D1");
            h.Pick("Statistics Type", "Max");
            h.Tap("BoxView");
            See(h, "Pick a Color");
            h.Tap("#9C27B0");
            See(h, "Create Statistics Pane");
            beforeReturn();
            h.Tap("Create");
            // No drops exist yet, so the new Max D1 card reads 0.00 in μm.
            See(h, "Max D1 · 0.00 · μm");
            // The card keeps the exact hex value tapped in the colour picker.
            Assert.Equal("#9C27B0", h.Invoke(() => cards().Single(c => c.Label == "Max D1").Color));

            h.Tap("Max D1 > Edit");
            See(h, "[Entry Order: 0]");
            h.Type("Order", "7");
            beforeReturn();
            h.Tap("Save");
            // Until polls because saving reorders the cards asynchronously; order 7 is above the
            // defaults, so Max D1 must end up last.
            Assert.True(Until(h, () => cards().Last().Label == "Max D1" && cards().Last().Order == 7), h.Screen());

            h.Tap(defaults[0] + " > Delete");
            h.Answer("Yes");
            // Deleting defaults[0] leaves the other default and then the custom card, in that
            // order.
            Assert.Equal(new[] { defaults[1], "Max D1" }, h.Invoke(() => cards().Select(c => c.Label).ToList()));

            h.Tap(reset);
            h.Answer("Yes");
            // Reset restores exactly the default labels in default order, so the custom card is
            // gone again.
            Assert.True(Until(h, () => cards().Select(c => c.Label).SequenceEqual(defaults)), h.Screen());
        }

        /// <summary>
        /// J6: statistic cards are added, edited, deleted and reset on the project, session and
        /// location overviews; the colour comes back from ColorPickerPage through ColorChangedEvent.
        /// </summary>
        [Fact]
        public void StatisticCardsAreCustomisedAtEachLevel()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                // The project overview reloads on return at most once in 2 s.
                CustomiseCards(h, () => ViewModel<ProjectInfoPageViewModel>(h).Aggregations, "plus.svg", "reset.svg",
                    new[] { "Sessions", "Locations" }, () => h.Wait(2));

                NewSession(h, "Session 1");
                // Session and location overviews need no pause before returning, so beforeReturn
                // does nothing.
                CustomiseCards(h, () => ViewModel<SessionInfoPageViewModel>(h).Aggregations, "Add Statistic", "Reset Statistics",
                    new[] { "Locations", "Drops" }, () => { });

                NewLocation(h, "Location 1", Zurich);
                CustomiseCards(h, () => ViewModel<LocationInfoPageViewModel>(h).Aggregations, "Add Statistic", "Reset Statistics",
                    new[] { "Drops", "Images" }, () => { });
            }
        }

        /// <summary>
        /// Counts, minimum, maximum and average of drops stored in two sessions, at project,
        /// session and location level, in metric and imperial units.
        /// </summary>
        [Fact]
        public async Task AggregationsAreComputedFromTheStoredDrops()
        {
            // HOME points at an empty folder, so the database set up below starts with no rows.
            using (var home = new TempHome())
            {
                var models = new ModelProvider(new SqlConnectionProvider());
                await DbUtils.SetupDb(new DatabaseStructureModel(new SqlConnectionProvider(), models), models, false);
                var project = new Project { Name = "Project 1" };
                Assert.True(await models.CreateRalvitraProject(project));
                var settings = await models.GetApplicationSettings();
                settings.LastProjectId = project.RalvitraProjectId;
                await models.SaveAppSettings(settings);

                var first = new RalvitraSession { Name = "Session 1", ProjectId = 1 };
                var second = new RalvitraSession { Name = "Session 2", ProjectId = 1 };
                await models.CreateRalvitraSession(first);
                await models.CreateRalvitraSession(second);
                // Locations 0 and 1 belong to the first session and location 2 to the second.
                var locations = new[] { first, first, second }.Select(s => new RalvitraLocation { RalvitraSessionId = s.RalvitraSessionId }).ToList();
                foreach (var l in locations)
                {
                    await models.CreateRalvitraLocation(l);
                }
                // (location, D1 in μm, E in MPa)
                foreach (var (l, d1, e) in new[] { (0, 100.0, 50.0), (0, 200.0, 70.0), (1, 300.0, 90.0), (2, 400.0, 30.0) })
                {
                    await models.CreateRalvitraDrop(new RalvitraDrop { LocationId = locations[l].RalvitraLocationId, PeakD1 = d1, E1 = e });
                }
                // The only image sits on location 2, so only the project level counts it.
                await models.CreateRalvitraLocationFile(new RalvitraLocationFile { LocationId = locations[2].RalvitraLocationId, Name = "a.jpg" });

                // Each level gets the same six cards in the same order, which is the order the
                // assertions expect.
                foreach (var (input, type) in new[] { (InputType.Sessions, AggregationType.Count), (InputType.Locations, AggregationType.Count), (InputType.Drops, AggregationType.Count),
                    (InputType.Images, AggregationType.Count), (InputType.DropsDeflectionGeo1, AggregationType.Max), (InputType.DropsEmoduli, AggregationType.Avg) })
                {
                    await models.CreateProjectAggregation(new ProjectAggregation { ProjectId = project.RalvitraProjectId, Input = input, Type = type });
                    await models.CreateSessionAggregation(new SessionAggregation { SessionId = first.RalvitraSessionId, Input = input, Type = type });
                    await models.CreateLocationAggregation(new LocationAggregation { LocationId = locations[0].RalvitraLocationId, Input = input, Type = type });
                }
                // Only location 0 gets an extra Min D1 card, and it appears after the six shared
                // ones.
                await models.CreateLocationAggregation(new LocationAggregation { LocationId = locations[0].RalvitraLocationId, Input = InputType.DropsDeflectionGeo1, Type = AggregationType.Min });

                // Count cards have an empty unit label, which leaves a double space before each
                // separator.
                string Show(List<Aggregation> a) => string.Join(" | ", a.Select(x => x.Label + " " + x.Value + " " + x.UnitsLabel));
                // The project sees all four drops, so Max D1 is 400 and Avg E is (50+70+90+30)/4 =
                // 60.
                Assert.Equal("Sessions 2  | Locations 3  | Drops 4  | Images 1  | Max D1 400.00 μm | Avg E 60.00 MPa",
                    Show(await AggregationUtils.ComputeAggregationsProjectLevel(project.RalvitraProjectId, models, UnitSystem.Metric)));
                // Session 1 holds the drops of locations 0 and 1, so Max D1 is 300 and Avg E is
                // (50+70+90)/3 = 70. The Sessions count is 0 at this level.
                Assert.Equal("Sessions 0  | Locations 2  | Drops 3  | Images 0  | Max D1 300.00 μm | Avg E 70.00 MPa",
                    Show(await AggregationUtils.ComputeAggregationsSessionLevel(first.RalvitraSessionId, models, UnitSystem.Metric)));
                // Location 0 holds D1 100 and 200, so Max is 200, Min is 100 and Avg E is
                // (50+70)/2 = 60. Sessions and Locations read 0 here.
                Assert.Equal("Sessions 0  | Locations 0  | Drops 2  | Images 0  | Max D1 200.00 μm | Avg E 60.00 MPa | Min D1 100.00 μm",
                    Show(await AggregationUtils.ComputeAggregationsLocationLevel(locations[0].RalvitraLocationId, models, UnitSystem.Metric)));
                // Imperial converts the values. 400 μm / 25.4 gives 15.75 mils, and 60 MPa × 0.145
                // gives 8.70 ksi.
                Assert.Equal("Sessions 2  | Locations 3  | Drops 4  | Images 1  | Max D1 15.75 mils | Avg E 8.70 ksi",
                    Show(await AggregationUtils.ComputeAggregationsProjectLevel(project.RalvitraProjectId, models, UnitSystem.Imperial)));
            }
        }
    }
}
