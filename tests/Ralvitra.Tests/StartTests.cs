using System;
using System.IO;
using System.Linq;
using Ralvitra.Services.DataAccess;
using Xunit;

namespace Ralvitra.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A new user: the splash starts the main activity, WelcomePage sets up the database,
        /// asks the licence server (which refuses), and the app goes on to Home inside the menu.
        /// </summary>
        [Fact]
        public void NewUserReachesHomeAfterTheLicenceServerRefuses()
        {
            using (var server = new LicenseServer())
            using (var app = new AppSession())
            {
                app.Start();
                Assert.StartsWith("GET /odata/RalvitraDevices", server.ReadRequest());
                var screen = app.Host.Screen();
                Assert.Contains("Home", screen);
                Assert.Contains("Projects", screen);
                Assert.True(File.Exists(Path.Combine(app.Home.Path, "Documents", "Ralvitra", "Ralvitra.db3")));
                Assert.Equal("2.1.0", app.Resolve<IModelProvider>().GetApllicationInformation().Result.SqlVersion);
            }
        }

        /// <summary>
        /// Offline with no licence data stored, the app shows the licence message and closes.
        /// </summary>
        [Fact]
        public void OfflineWithoutLicenceDataTheAppCloses()
        {
            Environment.SetEnvironmentVariable("RALVITRA_CONNECTED", "0");
            try
            {
                using (var app = new AppSession())
                {
                    app.Launch();
                    Assert.True(app.Host.WaitFor("requires internet connection"), app.Host.Screen());
                    app.Host.Answer("OK");
                    app.Host.Wait(1);
                    Assert.True(app.Host.IsClosed);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALVITRA_CONNECTED", null);
            }
        }

        /// <summary>
        /// Every page of the app loads inside the running app: its XAML, the elements its code
        /// looks up and every resource it names are there.
        /// </summary>
        [Fact]
        public void EveryPageLoadsWithItsResources()
        {
            using (var app = AppSession.Started())
            {
                var pages = typeof(App).Assembly.GetTypes()
                    .Where(t => typeof(Xamarin.Forms.Page).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .ToList();
                Assert.True(pages.Count > 50);
                foreach (var type in pages)
                {
                    app.Host.Invoke(() => Activator.CreateInstance(type));
                }
            }
        }
    }
}
