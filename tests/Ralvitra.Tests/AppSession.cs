using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Launcher;
using Plugin.BluetoothLE;
using Prism.Ioc;
using Prism.Unity;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.User;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Common;
using Xunit;

namespace Ralvitra.Tests
{
    /// <summary>
    /// One run of the app as its host starts it, in a fresh HOME. Before the start it may store
    /// what a synced licence would have left in the private database: the simulated device's
    /// Equipment row and, for Pro jobs, a Paid licence for it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public TempHome Home { get; }
        public Host Host { get; private set; }

        public AppSession(bool device = false, bool pro = false, TempHome home = null)
        {
            Home = home ?? new TempHome();
            SimulatedDeflectometer.Current.Reset();
            if (device || pro)
            {
                Seed(pro).GetAwaiter().GetResult();
            }
        }

        public static AppSession Started(bool device = false, bool pro = false)
        {
            var session = new AppSession(device, pro);
            session.Start();
            return session;
        }

        /// <summary>
        /// Starts the app and waits for the Home tab that WelcomePage leads to.
        /// </summary>
        public void Start()
        {
            Launch();
            Assert.True(Host.WaitFor("Projects", 30), Host.Screen());
        }

        /// <summary>
        /// Starts the app without waiting for a page.
        /// </summary>
        public void Launch()
        {
            Host = new Host();
            Host.Start(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Ends this run and starts the app again on the same HOME.
        /// </summary>
        public void Restart()
        {
            StopApp();
            Start();
        }

        public T Resolve<T>() => ((PrismApplication)Host.App).Container.Resolve<T>();

        private async Task Seed(bool pro)
        {
            var models = new ModelProvider(new SqlConnectionProvider());
            await DbUtils.SetupDb(new DatabaseStructureModel(new SqlConnectionProvider(), models), models, false);
            var equipment = new Equipment() { SerialNumber = SimulatedDeflectometer.Current.SerialNumber, Guid = Guid.NewGuid().ToString() };
            await models.CreateEquipment(equipment);
            if (pro)
            {
                await models.CreateLicense(new License()
                {
                    EquipmentId = equipment.EquipmentId,
                    Type = LicenseType.Paid,
                    IssuedOn = DateTime.UtcNow.AddDays(-1),
                    ExpiresOn = DateTime.UtcNow.AddYears(1)
                });
            }
        }

        private void StopApp()
        {
            if (Host == null)
            {
                return;
            }
            try
            {
                Resolve<IAutoConectService>().Stop().Wait(TimeSpan.FromSeconds(10));
            }
            catch (Exception)
            {
            }
            Host.Dispose();
            Host = null;
            TempHome.QuietAfter = DateTime.UtcNow.AddSeconds(6.5);
        }

        public void Dispose()
        {
            StopApp();
            Home.Dispose();
        }
    }

    /// <summary>
    /// The licence server stand-in, run beside the app on a free port of this machine.
    /// </summary>
    public sealed class LicenseServer : IDisposable
    {
        private readonly Process process;

        public LicenseServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("RALVITRA_LICENSE_PORT", port.ToString());

            // The tests run from tests/Ralvitra.Tests/bin/<configuration>/net10.0/.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            var dll = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "LicenseServer", "bin", output.Parent.Name, output.Name, "LicenseServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false });
            Assert.Contains("listening", process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// The next request line the server printed.
        /// </summary>
        public string ReadRequest() => process.StandardOutput.ReadLine();

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Environment.SetEnvironmentVariable("RALVITRA_LICENSE_PORT", null);
        }
    }
}
