using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher;
using Microcharts;
using Ralvitra.Model.App;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using Ralvitra.ViewModels.Location;
using Ralvitra.ViewModels.Project;
using Ralvitra.ViewModels.Sessions;
using SkiaSharp;
using SQLite;
using Xunit;

namespace Ralvitra.Tests
{
    /// <summary>
    /// Projects, sessions, locations, their photos and the map (jobs J1-J18 of notes/jobs.md),
    /// each driven through the real app as a user drives it from the Launcher, and the rules they
    /// rest on: name templates, unique names, LastProjectId routing and deletes.
    /// </summary>
    public class ProjectsSessionsLocationsTests : IDisposable
    {
        public const string Zurich = "47.3769,8.5417,408";
        public const string Bern = "46.948,7.4474,540";

        public void Dispose() => Environment.SetEnvironmentVariable("RALVITRA_GPS", null);

        #region Steps a user takes

        internal static void See(Host h, string text, double seconds = 10) => Assert.True(h.WaitFor(text, seconds), "\"" + text + "\" not on screen:\n" + h.Screen());

        /// <summary>From the Home or Projects tab: a new project with the suggested name; its tabs open.</summary>
        internal static void NewProject(Host h, string name)
        {
            h.Tap("Projects");
            h.Tap("addProject50.png");
            See(h, "[Entry Title: " + name + "]");
            h.Tap("Create");
            See(h, "Project Summary");
        }

        /// <summary>From the project's tabs: a new session with the suggested name; its tabs open.</summary>
        internal static void NewSession(Host h, string name)
        {
            h.Tap("Sessions");
            h.Tap("addSession50.png");
            See(h, "[Entry Title: " + name + "]");
            h.Tap("Create");
            See(h, "Name: " + name);
        }

        /// <summary>From the session's tabs: a new location at the GPS position, with a photo if asked; its tabs open.</summary>
        internal static void NewLocation(Host h, string name, string gps, bool photo = false)
        {
            Environment.SetEnvironmentVariable("RALVITRA_GPS", gps);
            h.Tap("Locations");
            h.Tap("addLocation50.png");
            See(h, "[Entry Name: " + name + "]");
            See(h, "Altitude: " + gps.Split(',')[2] + ".0");
            if (photo)
            {
                h.Tap("Take a Picture");
                See(h, "RalvitraLocationFile");
            }
            h.Tap("Create");
            See(h, "Name: " + name);
        }

        /// <summary>Lets the app run until the condition holds, for at most 10 s.</summary>
        internal static bool Until(Host h, Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) h.Wait(0.1);
            return condition();
        }

        internal static T ViewModel<T>(Host h) => h.Invoke(() => (T)h.CurrentPage.BindingContext);

        internal static string ProjectFolder(AppSession app, int projectId) => Path.Combine(app.Home.Path, "Documents", "Ralvitra", "Project" + projectId);

        internal static SQLiteConnection ProjectDatabase(AppSession app, int projectId) =>
            new SQLiteConnection(Path.Combine(ProjectFolder(app, projectId), "Project" + projectId + ".db3"));

        #endregion

        /// <summary>
        /// J1: Home shows the current project with its session and location counts, and its tiles
        /// open the project, the map, the settings and the hardware pages.
        /// </summary>
        [Fact]
        public void HomeShowsTheCurrentProjectAndItsTilesOpenTheirPages()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                See(h, "Select a Project");
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                h.Back();
                h.Back();
                h.Tap("Home");
                See(h, "[tap: Project 1 · 1 · 1]");

                h.Tap("Map");
                See(h, "=== Locations ===");
                h.Back();
                h.Tap("Settings");
                See(h, "=== Settings ===");
                h.Back();
                h.Tap("Hardware");
                See(h, "=== My Devices ===");
                h.Back();
                h.Tap("Project 1");
                See(h, "Project Summary");
            }
        }

        /// <summary>
        /// J2-J4: the project list makes a project current, creates projects, and edits and deletes
        /// them through EditProjectPage; deleting the current project leaves none current. A delete
        /// from a row keeps the counts of the remaining projects.
        /// </summary>
        [Fact]
        public async Task ProjectListChoosesCreatesEditsAndDeletesProjects()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                var models = app.Resolve<IModelProvider>();
                NewProject(h, "Project 1");
                h.Back();
                NewProject(h, "Project 2");
                h.Back();
                See(h, "Project 1 · 0 · 0");
                See(h, "Project 2 · 0 · 0");
                Assert.Equal(2, (await models.GetApplicationSettings()).LastProjectId);

                h.Tap("Project 1");
                See(h, "Project Summary");
                Assert.Equal(1, (await models.GetApplicationSettings()).LastProjectId);
                Assert.Equal("Project 1", ViewModel<ProjectInfoPageViewModel>(h).Project.Name);
                h.Back();

                h.Tap("Project 2 > Edit");
                See(h, "[Entry Title: Project 2]");
                h.Type("Title", "Bridge");
                h.Tap("Save");
                See(h, "Bridge · 0 · 0");

                h.Tap("Project 1 > Edit");
                See(h, "[Entry Title: Project 1]");
                h.Tap("Delete");
                h.Answer("Yes");
                See(h, "=== Projects ===");
                Assert.DoesNotContain("Project 1", h.Screen());
                Assert.Null((await models.GetApplicationSettings()).LastProjectId);
                Assert.Equal(new[] { "Bridge" }, (await models.GetRalvitraProjects()).Select(p => p.Name));
                h.Tap("Home");
                See(h, "Select a Project");

                h.Tap("Projects");
                h.Tap("Bridge");
                See(h, "Project Summary");
                NewSession(h, "Session 1");
                h.Back();
                h.Back();
                NewProject(h, "Project 1");
                h.Back();
                See(h, "Bridge · 1 · 0");
                h.Tap("Project 1 > Delete");
                h.Answer("Yes");
                Assert.True(Until(h, () => !h.Screen().Contains("Project 1 ·")), h.Screen());
                See(h, "Bridge · 1 · 0");
            }
        }

        /// <summary>
        /// J5: the project overview puts a pin for each location of every session at its position,
        /// its statistic cards count the sessions and locations, and its compaction chart counts
        /// the locations that passed and failed.
        /// </summary>
        [Fact]
        public async Task ProjectOverviewShowsLocationPinsStatisticCardsAndCompactionChart()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                NewLocation(h, "Location 2", Bern);
                h.Back();
                h.Back();
                var models = app.Resolve<IModelProvider>();
                foreach (var (locationId, state) in new[] { (1, CompactionState.Passed), (2, CompactionState.Failed) })
                {
                    var compaction = new Compaction() { LocationId = locationId, Type = CustomCompactionType.Emoduli, State = state };
                    Assert.True(await models.CreateCompaction(compaction));
                }
                // The overview reloads when its tab shows again, at most once in 2 s.
                h.Wait(2);
                h.Tap("Project Summary");
                See(h, "[Map: Location 1, Location 2]");
                See(h, "Sessions · 1");
                See(h, "Locations · 2");
                var overview = ViewModel<ProjectInfoPageViewModel>(h);
                Assert.Equal(new[] { (47.3769, 8.5417), (46.948, 7.4474) }, overview.Locations.Select(p => (p.Position.Latitude, p.Position.Longitude)));
                Assert.True(overview.DisplayCompactionStatistics);
                Assert.Equal(new[] { 1f, 1f, 0f }, overview.CompactionChart.Entries.Select(e => e.Value));
            }
        }

        /// <summary>
        /// J7-J9: the session list opens a session, creates sessions, and edits and deletes them
        /// through EditSessionPage; a session save reports its success.
        /// </summary>
        [Fact]
        public async Task SessionListOpensCreatesEditsAndDeletesSessions()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                h.Back();
                NewSession(h, "Session 2");
                h.Back();
                See(h, "Session 1 · 0");
                See(h, "Session 2 · 0");

                h.Tap("Session 1");
                See(h, "Name: Session 1");
                h.Back();

                h.Tap("Session 1 > Edit");
                See(h, "[Entry Title: Session 1]");
                h.Type("Title", "Morning");
                h.Tap("Save");
                See(h, "Morning · 0");
                var models = app.Resolve<IModelProvider>();
                Assert.True(await models.SaveRalvitraSession((await models.GetRalvitraSessions(1)).Single(s => s.Name == "Morning")));

                h.Tap("Session 2 > Edit");
                See(h, "[Entry Title: Session 2]");
                h.Tap("Delete");
                h.Answer("Yes");
                See(h, "=== Sessions ===");
                Assert.DoesNotContain("Session 2", h.Screen());
                using (var db = ProjectDatabase(app, 1))
                {
                    Assert.Equal(new[] { "Morning" }, db.Table<RalvitraSession>().ToList().Select(s => s.Name));
                }
            }
        }

        /// <summary>
        /// J10: the session overview pins its locations, charts the drops stored at each location
        /// and counts them on its cards.
        /// </summary>
        [Fact]
        public async Task SessionOverviewShowsPinsDropCountChartAndCards()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                NewLocation(h, "Location 2", Bern);
                h.Back();
                var models = app.Resolve<IModelProvider>();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(await models.CreateRalvitraDrop(new RalvitraDrop { LocationId = 1, PeakD1 = 100 + i, E1 = 50 }));
                }

                h.Tap("Session Summary");
                See(h, "Drops · 3");
                See(h, "Locations · 2");
                See(h, "[Map: Location 1, Location 2]");
                var session = ViewModel<SessionInfoPageViewModel>(h);
                Assert.True(session.HasDropCount);
                Assert.Equal(new[] { 3f, 0f }, ((PointChart)session.DropCountChart).Entries.Select(e => e.Value));
                Assert.Equal(new[] { (47.3769, 8.5417), (46.948, 7.4474) }, session.Locations.Select(p => (p.Position.Latitude, p.Position.Longitude)));
            }
        }

        /// <summary>
        /// J11, J13: the location list opens a location, edits it through EditLocationPage, deletes one
        /// and creates more.
        /// </summary>
        [Fact]
        public void LocationListOpensEditsDeletesAndCreatesLocations()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                NewLocation(h, "Location 2", Bern);
                h.Back();
                See(h, "Location 1 · 0");
                See(h, "Location 2 · 0");

                h.Tap("Location 1");
                See(h, "Name: Location 1");
                h.Back();

                h.Tap("Location 2 > Edit");
                See(h, "[Entry Name: Location 2]");
                h.Type("Name", "Second spot");
                h.Tap("Save");
                See(h, "Second spot · 0");

                h.Tap("Location 1 > Delete");
                h.Answer("Yes");
                See(h, "=== Locations ===");
                Assert.DoesNotContain("Location 1", h.Screen());
                using (var db = ProjectDatabase(app, 1))
                {
                    var stored = db.Table<RalvitraLocation>().ToList().Single();
                    Assert.Equal(("Second spot", 46.948, 7.4474), (stored.Name, stored.Latitude, stored.Longitude));
                }
            }
        }

        /// <summary>
        /// J12: a new location takes its position from the GPS and follows it while the page is
        /// open; a photo from the camera is copied into the project folder with a 98 x 98 JPEG
        /// thumbnail made by the Android image resizer.
        /// </summary>
        [Fact]
        public void CreateLocationTakesTheGpsPositionAndPhotosWithThumbnails()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                Environment.SetEnvironmentVariable("RALVITRA_GPS", Zurich);
                h.Tap("Locations");
                h.Tap("addLocation50.png");
                See(h, "Latitude: 47.376900");
                See(h, "Altitude: 408.0");
                // The user walks on to the next spot before creating it.
                Environment.SetEnvironmentVariable("RALVITRA_GPS", Bern);
                See(h, "Latitude: 46.948000");
                h.Tap("Take a Picture");
                See(h, "RalvitraLocationFile");
                h.Tap("Create");
                See(h, "Images · 1");

                using (var db = ProjectDatabase(app, 1))
                {
                    var location = db.Table<RalvitraLocation>().ToList().Single();
                    Assert.Equal((46.948, 7.4474, 540.0), (location.Latitude, location.Longitude, location.Altitude));
                    var photo = db.Table<RalvitraLocationFile>().ToList().Single();
                    Assert.Equal(location.RalvitraLocationId, photo.LocationId);
                    Assert.Equal(ProjectFolder(app, 1), Path.GetDirectoryName(photo.Path));
                    Assert.True(File.Exists(photo.Path));
                    using (var codec = SKCodec.Create(new MemoryStream(photo.ThumbnailImage)))
                    {
                        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                        Assert.Equal((98, 98), (codec.Info.Width, codec.Info.Height));
                    }
                }
            }
        }

        /// <summary>
        /// J14: the location overview counts the location's drops and photos on its cards, and its
        /// "New Location" creates the next location of the same session in its place.
        /// </summary>
        [Fact]
        public void LocationOverviewShowsCardsAndCreatesTheNextLocation()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich, photo: true);
                See(h, "Drops · 0");
                See(h, "Images · 1");
                See(h, "Pictures: 1");

                Environment.SetEnvironmentVariable("RALVITRA_GPS", Bern);
                h.Tap("New Location");
                See(h, "[Entry Name: Location 2]");
                See(h, "Latitude: 46.948000");
                h.Tap("Create");
                See(h, "Name: Location 2");
                See(h, "Images · 0");
                h.Back();
                See(h, "=== Locations ===");
                See(h, "Location 1 · 0");
                See(h, "Location 2 · 0");
                h.Back();
                See(h, "Session 1 · 2");
            }
        }

        /// <summary>
        /// J17: the photos tab adds a photo from the camera, opens one, and deletes it with its file.
        /// </summary>
        [Fact]
        public void LocationPhotosAreAddedViewedAndDeleted()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich, photo: true);
                h.Tap("Location Images");
                See(h, "• Ralvitra.Model.Location.RalvitraLocationFile");
                h.Tap("addImage50.png");
                Assert.True(Until(h, () => h.Screen().Split("RalvitraLocationFile").Length == 3), h.Screen());
                string[] paths;
                using (var db = ProjectDatabase(app, 1))
                {
                    paths = db.Table<RalvitraLocationFile>().ToList().Select(f => f.Path).ToArray();
                }
                Assert.Equal(2, paths.Length);

                h.Tap("#2");
                See(h, "=== Location Image ===");
                Assert.True(Until(h, () => ViewModel<LocationImagePageViewModel>(h).FileStream.Length > 0));
                h.Tap("trash50.png");
                h.Answer("Yes");
                See(h, "=== Location Images ===");
                Assert.False(File.Exists(paths[1]));
                Assert.True(File.Exists(paths[0]));
                using (var db = ProjectDatabase(app, 1))
                {
                    Assert.Equal(new[] { paths[0] }, db.Table<RalvitraLocationFile>().ToList().Select(f => f.Path));
                }
                h.Tap("Location Summary");
                See(h, "Images · 1");
            }
        }

        /// <summary>
        /// J18: the map shows the locations of the current project only, from Home and from the
        /// menu, and follows a change of project.
        /// </summary>
        [Fact]
        public void MapShowsTheCurrentProjectsLocations()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                h.Back();
                h.Back();
                NewProject(h, "Project 2");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Bern);
                h.Back();
                NewLocation(h, "Location 2", "46.95,7.45,541");
                h.Back();
                h.Back();
                h.Back();

                h.Tap("Home");
                h.Tap("Map");
                See(h, "[Map: Location 1, Location 2]");
                Assert.Equal(new[] { 46.948, 46.95 }, ViewModel<Ralvitra.ViewModels.Map.MapPageViewModel>(h).MapPins.Select(p => p.Position.Latitude));
                h.Back();

                h.Tap("Projects");
                h.Tap("Project 1");
                See(h, "Project Summary");
                h.Tap("Menu");
                h.Tap("Map");
                See(h, "[Map: Location 1]");
                Assert.Equal(new[] { 47.3769 }, ViewModel<Ralvitra.ViewModels.Map.MapPageViewModel>(h).MapPins.Select(p => p.Position.Latitude));
            }
        }

        /// <summary>
        /// Name templates: the templates stored in the settings (a missing placeholder is
        /// appended after the text before any stray brace, a wrong one falls back to the default)
        /// name new projects, sessions and
        /// locations with the first number not taken.
        /// </summary>
        [Fact]
        public async Task NewNamesComeFromTheTemplatesWithTheFirstFreeNumber()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                var models = app.Resolve<IModelProvider>();
                var settings = await models.GetApplicationSettings();
                settings.ProjectNameTemplate = "Site";
                settings.SessionNameTemplate = "Run {1}";
                settings.LocaionNameTemplate = "Point {x";
                Assert.True(await models.SaveAppSettings(settings));

                NewProject(h, "Site1");
                h.Back();
                NewProject(h, "Site2");
                h.Back();
                h.Tap("Site1 > Edit");
                See(h, "[Entry Title: Site1]");
                h.Type("Title", "Old site");
                h.Tap("Save");
                See(h, "Old site · 0 · 0");
                NewProject(h, "Site1");

                NewSession(h, "Session 1");
                NewLocation(h, "Point 1", Zurich);
                h.Back();
                NewLocation(h, "Point 2", Bern);
            }
        }

        /// <summary>
        /// Unique names (UniqueNameBehavior on the names the view models hold as taken): an empty
        /// name or one already used in the same list is refused; an edited item may keep its own
        /// name; the same name is free in another session.
        /// </summary>
        [Fact]
        public void EmptyAndTakenNamesAreRefused()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();

                Environment.SetEnvironmentVariable("RALVITRA_GPS", Bern);
                h.Tap("addLocation50.png");
                See(h, "[Entry Name: Location 2]");
                See(h, "[Button: Create]");
                h.Type("Name", "Location 1");
                See(h, "[Button: Create] (disabled)");
                h.Type("Name", "  ");
                See(h, "[Button: Create] (disabled)");
                h.Type("Name", "Gate");
                See(h, "[Button: Create]\n");
                h.Tap("Create");
                See(h, "Name: Gate");
                h.Back();

                h.Tap("Gate > Edit");
                See(h, "[Entry Name: Gate]");
                See(h, "[Button: Save]\n");
                h.Type("Name", "Location 1");
                See(h, "[Button: Save] (disabled)");
                h.Back();

                h.Back();
                NewSession(h, "Session 2");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                h.Back();
                h.Tap("Session 2 > Edit");
                See(h, "[Entry Title: Session 2]");
                h.Type("Title", "Session 1");
                See(h, "[Button: Save] (disabled)");
                h.Type("Title", "Session 2");
                See(h, "[Button: Save]\n");
                h.Back();
                h.Back();
                h.Tap("addProject50.png");
                See(h, "[Entry Title: Project 2]");
                h.Type("Title", "Project 1");
                See(h, "[Button: Create] (disabled)");
            }
        }

        /// <summary>
        /// LastProjectId picks the project database: each project's sessions and locations are
        /// stored in its own file, the project list counts each project from its own file
        /// whichever project is current, and after a restart the current project and all records
        /// are still there.
        /// </summary>
        [Fact]
        public async Task EachProjectsRecordsGoToItsOwnDatabaseAndSurviveARestart()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                h.Back();
                h.Back();
                NewProject(h, "Project 2");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich);
                h.Back();
                NewLocation(h, "Location 2", Bern);
                h.Back();
                h.Back();
                h.Back();
                See(h, "Project 1 · 1 · 0");
                See(h, "Project 2 · 1 · 2");

                h.Tap("Project 1");
                See(h, "Project Summary");
                h.Back();
                See(h, "Project 1 · 1 · 0");
                See(h, "Project 2 · 1 · 2");
                using (var one = ProjectDatabase(app, 1))
                using (var two = ProjectDatabase(app, 2))
                {
                    Assert.Equal((1, 0), (one.Table<RalvitraSession>().Count(), one.Table<RalvitraLocation>().Count()));
                    Assert.Equal((1, 2), (two.Table<RalvitraSession>().Count(), two.Table<RalvitraLocation>().Count()));
                }

                app.Restart();
                h = app.Host;
                See(h, "[tap: Project 1 · 1 · 0]");
                Assert.Equal(1, (await app.Resolve<IModelProvider>().GetApplicationSettings()).LastProjectId);
                h.Tap("Projects");
                See(h, "Project 1 · 1 · 0");
                See(h, "Project 2 · 1 · 2");
                h.Tap("Project 2");
                See(h, "Project Summary");
                h.Tap("Sessions");
                h.Tap("Session 1");
                h.Tap("Locations");
                See(h, "Location 1 · 0");
                See(h, "Location 2 · 0");
            }
        }

        /// <summary>
        /// LastProjectId lives on one settings instance: pages that read the settings at the same
        /// time (as Home, the project list and the menu do at start) get that instance, so a
        /// project switch made on it routes the next records.
        /// </summary>
        [Fact]
        public async Task SettingsReadAtOnceAreOneInstanceThatRoutesRecords()
        {
            using (var home = new TempHome())
            {
                var setup = new ModelProvider(new SqlConnectionProvider());
                await DbUtils.SetupDb(new DatabaseStructureModel(new SqlConnectionProvider(), setup), setup, false);
                var project = new Project { Name = "Project 1" };
                Assert.True(await setup.CreateRalvitraProject(project));

                var models = new ModelProvider(new SqlConnectionProvider());
                var read = await Task.WhenAll(models.GetApplicationSettings(), models.GetApplicationSettings());
                Assert.Same(read[0], read[1]);
                read[0].LastProjectId = project.RalvitraProjectId;
                Assert.True(await models.CreateRalvitraSession(new RalvitraSession { Name = "Session 1", ProjectId = 1 }));
                Assert.Single(await models.GetRalvitraSessions(project.RalvitraProjectId));
            }
        }

        /// <summary>
        /// Deletes reach what lies below: a deleted session's locations leave the project's counts
        /// and map, and a deleted project's database and photos leave the phone while the other
        /// project stays whole.
        /// </summary>
        [Fact]
        public void DeletingASessionOrAProjectTakesWhatLiesBelowWithIt()
        {
            using (var app = AppSession.Started())
            {
                var h = app.Host;
                NewProject(h, "Project 1");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich, photo: true);
                h.Back();
                h.Back();
                h.Back();
                NewProject(h, "Project 2");
                NewSession(h, "Session 1");
                NewLocation(h, "Location 1", Zurich, photo: true);
                h.Back();
                h.Back();
                NewSession(h, "Session 2");
                NewLocation(h, "Location 1", Bern);
                h.Back();
                h.Back();

                h.Tap("Session 2 > Delete");
                h.Answer("Yes");
                See(h, "=== Sessions ===");
                Assert.DoesNotContain("Session 2", h.Screen());
                h.Wait(2);
                h.Tap("Project Summary");
                See(h, "Locations · 1");
                See(h, "[Map: Location 1]");
                h.Back();

                h.Tap("Project 2 > Delete");
                h.Answer("Yes");
                See(h, "=== Projects ===");
                Assert.DoesNotContain("Project 2", h.Screen());
                Assert.False(Directory.Exists(ProjectFolder(app, 2)));
                Assert.Single(Directory.GetFiles(ProjectFolder(app, 1), "*.jpg"));
                // No project is stored as current (the list's count reload holds it as 0 in memory).
                using (var settings = new SQLiteConnection(Path.Combine(app.Home.Path, "Documents", "Ralvitra", "Ralvitra.db3")))
                {
                    Assert.Null(settings.Table<AppSettings>().First().LastProjectId);
                }
                using (var one = ProjectDatabase(app, 1))
                {
                    Assert.Equal((1, 1, 1), (one.Table<RalvitraSession>().Count(), one.Table<RalvitraLocation>().Count(), one.Table<RalvitraLocationFile>().Count()));
                }
            }
        }
    }
}
