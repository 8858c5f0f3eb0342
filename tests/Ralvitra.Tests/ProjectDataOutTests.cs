using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ralvitra.AppResources;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.InfoProvider;
using Ralvitra.ViewModels.Common;
using Xunit;

namespace Ralvitra.Tests
{
    /// <summary>
    /// The data that leaves the app (export, share, the backup before an upgrade), the demo
    /// project and the About pages.
    /// </summary>
    public class ProjectDataOutTests
    {
        /// <summary>
        /// Menu Export writes a zip of the current project's files into Download of the external
        /// storage, and the zip holds the project database.
        /// </summary>
        [Fact]
        public async Task ExportWritesTheProjectDatabaseZipToDownloads()
        {
            using (var app = new AppSession())
            {
                var id = await CreateProject("Bridge A");
                app.Start();
                app.Host.Tap("Menu");
                app.Host.Tap("Export");
                Assert.True(app.Host.WaitFor("Export: Successful"), app.Host.Screen());

                var zip = Directory.GetFiles(Path.Combine(app.Home.Path, "storage", "Download"), "Bridge A *.zip").Single();
                Assert.Equal("SQLite format 3", Header(ReadZip(zip), $"Project{id}.db3"));
            }
        }

        /// <summary>
        /// Menu Share hands a mail with the project database attached to the phone's mail app.
        /// </summary>
        [Fact]
        public async Task ShareMailsTheProjectDatabase()
        {
            using (var app = new AppSession())
            {
                var id = await CreateProject("Bridge B");
                app.Start();
                app.Host.Tap("Menu");
                app.Host.Tap("Share");
                app.Host.Wait(1);

                var message = Directory.GetFiles(Path.Combine(app.Home.Path, "outbox"), "message.txt", SearchOption.AllDirectories).Single();
                Assert.Contains($"Attachments: Project{id}.db3", File.ReadAllText(message));
                var attached = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(message), $"Project{id}.db3"));
                Assert.Equal("SQLite format 3", Encoding.ASCII.GetString(attached, 0, 15));
            }
        }

        /// <summary>
        /// A stored database of an older SqlVersion: WelcomePage offers a backup, writes the zip of
        /// all projects to Download, removes the old projects and sets up the database again.
        /// </summary>
        [Fact]
        public async Task UpgradeBacksUpAndRemovesTheOldProjects()
        {
            using (var app = new AppSession())
            {
                var id = await CreateProject("Old Road");
                var models = new ModelProvider(new SqlConnectionProvider());
                var system = await models.GetApllicationInformation();
                system.SqlVersion = "2.0.0";
                await models.SaveAppSystem(system);

                app.Launch();
                Assert.True(app.Host.WaitFor("would you like to make a project backup?", 30), app.Host.Screen());
                app.Host.Answer("Yes");
                Assert.True(app.Host.WaitFor("Projects", 30), app.Host.Screen());

                var zip = Directory.GetFiles(Path.Combine(app.Home.Path, "storage", "Download"), "Projects Backup *.zip").Single();
                Assert.Equal("SQLite format 3", Header(ReadZip(zip), $"Old Road/Project{id}.db3"));
                Assert.False(File.Exists(Path.Combine(app.Home.Path, "Documents", "Ralvitra", $"Project{id}", $"Project{id}.db3")));
                var fresh = new ModelProvider(new SqlConnectionProvider());
                Assert.Equal(AppConfiguration.SqlVersion, (await fresh.GetApllicationInformation()).SqlVersion);
                Assert.Empty(await fresh.GetRalvitraProjects());
            }
        }

        /// <summary>
        /// The eleventh tap on the menu's Demo Project stores the demo project from the shipped
        /// device recordings, and its drops show computed values (the simulated soil is 50 MPa).
        /// </summary>
        [Fact]
        public void DemoProjectShowsItsComputedDrops()
        {
            using (var app = AppSession.Started())
            {
                app.Host.Tap("Menu");
                for (var i = 0; i < 11; i++)
                {
                    app.Host.Tap("Demo Project");
                }
                app.Host.Wait(1);
                app.Host.Tap("Menu");
                app.Host.Tap("Projects");
                app.Host.Tap("Evredor Office Project");
                app.Host.Tap("Sessions");
                app.Host.Tap("Evredor Office");
                app.Host.Tap("Locations");
                app.Host.Tap("First Floor SW Department");
                app.Host.Tap("Data Collection");
                Assert.True(app.Host.WaitFor($"Drop - {DemoData.DropRawData.Count}"), app.Host.Screen());

                var screen = app.Host.Screen();
                var emod = screen.Split('\n').SkipWhile(l => l != "D1").Skip(3).First();
                Assert.InRange(double.Parse(emod, System.Globalization.CultureInfo.InvariantCulture), 45, 55);

                // The session overview averages the location's stored drop averages.
                app.Host.Back();
                app.Host.Tap("Session Summary");
                Assert.True(app.Host.WaitFor("Average E-Modulus: "), app.Host.Screen());
                var average = app.Host.Screen().Split('\n').Single(l => l.Contains("Average E-Modulus: ")).Split(": ")[1];
                Assert.InRange(double.Parse(average, System.Globalization.CultureInfo.InvariantCulture), 45, 55);
            }
        }

        /// <summary>
        /// Menu About opens the About, Privacy Policy and Version tabs; Version shows the
        /// information provider's version, which the manifest gives as About's version, and the
        /// patch notes.
        /// </summary>
        [Fact]
        public void AboutShowsItsTabsAndTheVersion()
        {
            using (var app = AppSession.Started())
            {
                app.Host.Tap("Menu");
                app.Host.Tap("About");
                Assert.True(app.Host.WaitFor("Light Weight Deflectometer"), app.Host.Screen());
                var about = app.Host.Screen().Split('\n').First(l => l.StartsWith("Version "));
                app.Host.Tap("Privacy Policy");
                Assert.Contains("[Privacy Policy]", app.Host.Screen());
                app.Host.Tap("Version");

                var screen = app.Host.Screen();
                Assert.Contains("Version " + app.Resolve<IInformationProvider>().AppVersion + "\n", screen);
                Assert.Contains(about + "\n", screen);
                Assert.Contains("Patch Notes", screen);
                Assert.Contains("Export option Fixed for West Cultures", screen);
            }
        }

        /// <summary>
        /// Creates a project with the app's own ModelProvider and makes it the current one.
        /// </summary>
        private static async Task<int> CreateProject(string name)
        {
            var models = new ModelProvider(new SqlConnectionProvider());
            if (!await new DatabaseStructureModel(new SqlConnectionProvider(), models).DatabaseInitialized())
            {
                await DbUtils.SetupDb(new DatabaseStructureModel(new SqlConnectionProvider(), models), models, false);
            }
            var project = new Model.Project.Project { Name = name, ProjectStart = DateTime.UtcNow, ProjectEnd = DateTime.UtcNow.AddDays(1) };
            Assert.True(await models.CreateRalvitraProject(project));
            var settings = await models.GetApplicationSettings();
            settings.LastProjectId = project.RalvitraProjectId;
            await models.SaveAppSettings(settings);
            return project.RalvitraProjectId;
        }

        /// <summary>
        /// Opens the zip once it is complete (the export may still be writing it) and reads each
        /// entry's first 15 bytes.
        /// </summary>
        private static ILookup<string, string> ReadZip(string path)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (var zip = ZipFile.OpenRead(path))
                    {
                        return zip.Entries.Select(e =>
                        {
                            using (var s = e.Open())
                            {
                                var head = new byte[15];
                                s.ReadExactly(head);
                                return (e.FullName, Encoding.ASCII.GetString(head));
                            }
                        }).ToList().ToLookup(e => e.FullName, e => e.Item2);
                    }
                }
                catch (InvalidDataException) when (attempt < 20)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
        }

        private static string Header(ILookup<string, string> entries, string name)
        {
            Assert.True(entries.Contains(name), "zip entries: " + string.Join(", ", entries.Select(e => e.Key)));
            return entries[name].Single();
        }
    }
}
