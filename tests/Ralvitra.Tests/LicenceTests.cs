using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.AppResources;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.User;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using Xunit;

namespace Ralvitra.Tests
{
    /// <summary>
    /// Licences: the list with its refresh against the refusing server, the Home expiry banner,
    /// the licence request mail, and the rules of AccountUtils.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// A paired device whose Paid licence expires in 20 days: Home shows the banner, which
        /// leads to the licence list; refresh asks the server at both addresses (the second only
        /// after the first fails), and the stored licence stays listed.
        /// </summary>
        [Fact]
        public async Task BannerLeadsToTheLicenceListWhichKeepsStoredLicencesWhenTheServerRefuses()
        {
            using (var server = new LicenseServer())
            using (var app = new AppSession(device: true))
            {
                var models = new ModelProvider(new SqlConnectionProvider());
                var equipment = (await models.GetEquipments()).Single();
                await PairAndLicense(models, equipment, LicenseType.Paid, TimeSpan.FromDays(20));
                app.Start();
                Assert.StartsWith("GET /odata/RalvitraDevices", Request(server));
                Assert.StartsWith("GET /odata/v2/RalvitraDevices", Request(server));

                Assert.True(app.Host.WaitFor("License Warning"), app.Host.Screen());
                app.Host.Tap("Frame");
                app.Host.Answer("OK");
                Assert.True(app.Host.WaitFor("Refresh Licenses"), app.Host.Screen());
                Assert.Contains(equipment.SerialNumber + " · Type: · Paid", app.Host.Screen());

                app.Host.Tap("Refresh Licenses");
                Assert.StartsWith("GET /odata/RalvitraDevices", Request(server));
                Assert.StartsWith("GET /odata/v2/RalvitraDevices", Request(server));
                app.Host.Wait(1);
                var screen = app.Host.Screen();
                Assert.Contains(equipment.SerialNumber + " · Type: · Paid", screen);
                Assert.Contains("Expires On:", screen);
                Assert.Single(await models.GetLicenses(equipment.EquipmentId));
            }
        }

        /// <summary>
        /// From the licence list, a request with empty fields is refused; a filled one goes out as
        /// a mail to the licence address and the page closes.
        /// </summary>
        [Fact]
        public void LicenceRequestIsMailedAndAnEmptyOneRefused()
        {
            using (var app = AppSession.Started())
            {
                var outbox = Path.Combine(app.Home.Path, "outbox");
                app.Host.Tap("Menu");
                app.Host.Tap("Settings");
                app.Host.Tap("Licenses");
                app.Host.Tap("Request License");
                app.Host.Tap("Request");
                Assert.True(app.Host.WaitFor("Please fill in"), app.Host.Screen());
                app.Host.Answer("OK");
                Assert.False(Directory.Exists(outbox));

                app.Host.Type("Name", "Ada Lovelace");
                app.Host.Type("Contact Mail", "ada@example.org");
                app.Host.Type("Device SN", "SIM-0001");
                app.Host.Tap("Request");
                Assert.True(app.Host.WaitFor("Refresh Licenses"), app.Host.Screen());
                var mail = File.ReadAllText(Directory.GetFiles(outbox, "message.txt", SearchOption.AllDirectories).Single());
                Assert.Contains("To: " + AppConfiguration.LicenseRequestMail, mail);
                Assert.Contains("License request for SIM-0001", mail);
                Assert.Contains("Name: Ada Lovelace", mail);
            }
        }

        /// <summary>
        /// Pro needs an unexpired Paid licence on a paired device: a trial (Free) licence or an
        /// expired Paid one does not give it, and a serial number that names no paired device
        /// gets nothing.
        /// </summary>
        [Fact]
        public async Task ProNeedsAnUnexpiredPaidLicenceOfAPairedDevice()
        {
            using (new TempHome())
            {
                var models = await Setup();
                var equipment = await Equipment(models, "SN-1");
                await PairAndLicense(models, equipment, LicenseType.Free, TimeSpan.FromDays(100));
                Assert.False(await AccountUtils.HasProLicense(models));

                await models.CreateLicense(new License { EquipmentId = equipment.EquipmentId, Type = LicenseType.Paid, ExpiresOn = DateTime.UtcNow.AddDays(-1) });
                Assert.False(await AccountUtils.HasProLicense(models));

                await models.CreateLicense(new License { EquipmentId = equipment.EquipmentId, Type = LicenseType.Paid, ExpiresOn = DateTime.UtcNow.AddDays(1) });
                Assert.True(await AccountUtils.HasProLicense(models));
                Assert.True(await AccountUtils.HasProLicense(models, "SN-1"));
                Assert.False(await AccountUtils.HasProLicense(models, "SN-2"));
            }
        }

        /// <summary>
        /// Only a licence that has not expired and expires within 30 days is expiring soon.
        /// </summary>
        [Fact]
        public void ExpiringSoonMeansWithinThirtyDaysAndNotExpired()
        {
            var now = DateTime.UtcNow;
            var licences = new[] { -1, 10, 29, 31, 45 }.Select(d => new License { LicenseId = d, ExpiresOn = now.AddDays(d) }).ToList();
            Assert.Equal(new[] { 10, 29 }, AccountUtils.GetSoonExpiringLicenses(licences).Select(l => l.LicenseId));
            Assert.Equal(new[] { 10, 29, 31, 45 }, AccountUtils.GetNonExpiredLicenses(licences).Select(l => l.LicenseId));
        }

        /// <summary>
        /// Pro data at a location needs an unexpired licence of any type among the paired devices
        /// and a drop there from a paired or licensed device; the demo drops (equipment 0) and
        /// expired licences do not count.
        /// </summary>
        [Fact]
        public async Task ProDataNeedsAnUnexpiredLicenceAndADropFromAPairedDevice()
        {
            using (new TempHome())
            {
                var models = await Setup();
                var project = new Model.Project.Project { Name = "P" };
                await models.CreateRalvitraProject(project);
                var settings = await models.GetApplicationSettings();
                settings.LastProjectId = project.RalvitraProjectId;
                await models.SaveAppSettings(settings);
                var equipment = await Equipment(models, "SN-1");
                var license = await PairAndLicense(models, equipment, LicenseType.Free, TimeSpan.FromDays(-1));

                await models.CreateRalvitraDrop(new RalvitraDrop { LocationId = 1, EquipmentId = 0 });
                await models.CreateRalvitraDrop(new RalvitraDrop { LocationId = 2, EquipmentId = equipment.EquipmentId });
                Assert.False(await AccountUtils.HasProData(models, 2));

                license.ExpiresOn = DateTime.UtcNow.AddDays(5);
                await models.SaveLicense(license);
                Assert.True(await AccountUtils.HasProData(models, 2));
                Assert.False(await AccountUtils.HasProData(models, 1));
            }
        }

        private static string Request(LicenseServer server)
        {
            var line = Task.Run(server.ReadRequest);
            Assert.True(line.Wait(TimeSpan.FromSeconds(20)), "the licence server got no request");
            return line.Result;
        }

        private static async Task<ModelProvider> Setup()
        {
            var models = new ModelProvider(new SqlConnectionProvider());
            await DbUtils.SetupDb(new DatabaseStructureModel(new SqlConnectionProvider(), models), models, false);
            return models;
        }

        private static async Task<Equipment> Equipment(IModelProvider models, string serialNumber)
        {
            var equipment = new Equipment { SerialNumber = serialNumber, Guid = Guid.NewGuid().ToString() };
            await models.CreateEquipment(equipment);
            return equipment;
        }

        /// <summary>
        /// Stores what pairing and a licence sync leave: the PairedEquipment row (not the last
        /// used device, so the app does not connect to it) and one licence expiring after the
        /// given time.
        /// </summary>
        private static async Task<License> PairAndLicense(IModelProvider models, Equipment equipment, LicenseType type, TimeSpan expiresIn)
        {
            await models.CreatePairedEquipment(new PairedEquipment { EquipmentId = equipment.EquipmentId, DeviceSn = equipment.SerialNumber, DeviceName = "Ralvitra", Uuid = Guid.NewGuid().ToString() });
            var license = new License { EquipmentId = equipment.EquipmentId, Type = type, IssuedOn = DateTime.UtcNow.AddDays(-300), ExpiresOn = DateTime.UtcNow.Add(expiresIn) };
            await models.CreateLicense(license);
            return license;
        }
    }
}
