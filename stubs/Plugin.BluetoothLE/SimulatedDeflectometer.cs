// Stands in for the Ralvitra light weight deflectometer itself: its firmware (the text protocol
// of 001_Ralvitra/src/Services/DeviceBluetoothLe/Commands), its load cell and its three
// geophones. The phone reaches it only through CrossBleAdapter (scan, connect, GATT).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// The one deflectometer in radio range. Settings (environment variables, read at start and on
    /// <see cref="Reset"/>): RALVITRA_SIM_NAME ("Ralvitra SIM"), RALVITRA_SIM_SERIAL ("SIM-0001"),
    /// RALVITRA_SIM_UUID ("5a1c0000-0000-4000-8000-000000000001"), RALVITRA_SIM_LCELL_SN ("LC-SIM-0001"),
    /// RALVITRA_SIM_GEO1_SN / _GEO2_SN / _GEO3_SN ("G1-SIM-0001" ...), RALVITRA_SIM_BATTERY_MV (3950),
    /// RALVITRA_SIM_EMODULUS (soil modulus in MPa, 50), RALVITRA_SIM_ADC_SENSITIVITY (the app's
    /// AppConfiguration.RalvitraAdcSensetivity, 2.5/32768 V per count), RALVITRA_SIM_TRACE (1 = log traffic to stderr).
    /// </summary>
    public sealed class SimulatedDeflectometer
    {
        public static readonly Guid ServiceUuid = new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455");
        public static readonly Guid NotifyCharacteristicUuid = new Guid("49535343-1e4d-4bd9-ba61-23c647249616");
        public static readonly Guid WriteCharacteristicUuid = new Guid("49535343-8841-43f4-a8d4-ecbe34729bb3");
        public const int PacketSize = 20;
        public const double SampleIntervalMs = 0.25;

        // The hardware, which the factory calibration below describes.
        private const short UnshuntedRef = 1000;         // load cell reading at zero load
        private const short ShuntedRef = 3000;           // reading with the calibration shunt on
        private const double ForceSlopeKn = 5.0;         // kN that the shunt step stands for
        private const double GeoVelocityPerCount = 8.0;  // µm/s of coil velocity per geophone count
        private const double GeoResonanceHz = 4.5, GeoDampingRatio = 0.7;
        private const double LoadPulseMs = 30.0;         // half-sine of the falling weight on the buffers
        private const double PlateRadiusMm = 150, Poisson = 0.35, PlateStressFactor = 2.0;
        private const double SurfaceWaveMmPerMs = 150;   // the bowl reaches the outer geophones later
        private static readonly double[] GeophoneRadiusMm = { 0, 300, 600 };

        public static SimulatedDeflectometer Current { get; } = new SimulatedDeflectometer();

        private readonly object gate = new object();
        private readonly object radioGate = new object();
        private readonly List<byte> input = new List<byte>();
        private Task radio = Task.CompletedTask;
        private Dictionary<string, string> system, program, calibration;
        private string name;
        private bool trace;

        private SimulatedDeflectometer()
        {
            Link = new DeviceLink(this);
            LoadFactoryState();
        }

        internal DeviceLink Link { get; }
        internal Subject<string> NameUpdated { get; } = new Subject<string>();

        /// <summary>The advertised name.</summary>
        public string Name
        {
            get => name;
            set { name = value; NameUpdated.OnNext(value); }
        }
        public Guid Uuid { get; private set; }
        public string SerialNumber { get { lock (gate) return system["SerialNumber"]; } }
        public int BatteryMillivolts { get; set; }
        /// <summary>Elastic modulus of the simulated ground under the plate, in MPa.</summary>
        public double SoilModulusMpa { get; set; }
        public double AdcSensitivity { get; private set; }
        /// <summary>The drop counter the device keeps over its life (GET PROGRAM DropCount).</summary>
        public int DropCount { get; set; }
        public bool PoweredOn { get; private set; }
        public bool Advertising => PoweredOn && !Link.IsConnected();
        public bool IsConnected => Link.IsConnected();
        public bool IsArmed { get; private set; }
        /// <summary>The last CTRL ARM arguments (trigger count, pretrigger ms), and SET WINDOW/COMPRESSION.</summary>
        public int TriggerLevel { get; private set; }
        public double PretriggerMs { get; private set; }
        public int WindowMs { get; private set; }
        public int Compression { get; private set; }

        /// <summary>Factory state: settings read again, calibration and counters restored, link dropped.</summary>
        public void Reset()
        {
            Link.Drop();
            LoadFactoryState();
        }

        /// <summary>
        /// Releases the weight. If armed, one uncompressed drop frame is built at once from a
        /// half-sine load of <paramref name="peakForceKn"/> kN (the app's force unit) and queued on
        /// the radio behind anything already sent, and the device is no longer armed. With the
        /// factory calibration the app stores a drop whose PeakF is this force (±0.0025 kN).
        /// Synchronous; returns false, and sends nothing, when not armed.
        /// </summary>
        public bool Drop(double peakForceKn)
        {
            if (double.IsNaN(peakForceKn) || peakForceKn < 0) throw new ArgumentOutOfRangeException(nameof(peakForceKn));
            byte[] frame;
            lock (gate)
            {
                if (!IsArmed) return false;
                frame = BuildDropFrame(peakForceKn);
                IsArmed = false;
                DropCount++;
            }
            OnRadio(() => Send(frame));
            Log($"drop {peakForceKn.ToString(CultureInfo.InvariantCulture)} kN -> {frame.Length} bytes");
            return true;
        }

        /// <summary>A calibration value as the device stores it, e.g. "ForceSlope" or "GeoDamping 2"; "?" when not set.</summary>
        public string CalibrationValue(string name)
        {
            lock (gate) return Value(calibration, name);
        }

        /// <summary>Waits until the app has armed the device (true) or the timeout passed (false).</summary>
        public async Task<bool> WaitForArmAsync(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!IsArmed && DateTime.UtcNow < end) await Task.Delay(20);
            return IsArmed;
        }

        /// <summary>Sends the unsolicited "Battery Low Warning" line.</summary>
        public void SendBatteryLowWarning() => OnRadio(() => SendLine("Battery Low Warning"));

        /// <summary>The power button, or a flat battery: "Powering Down", then the link drops and it stops advertising.</summary>
        public void PowerDown()
        {
            lock (gate)
            {
                if (!PoweredOn) return;
                PoweredOn = false;
                IsArmed = false;
            }
            OnRadio(() => { SendLine("Powering Down"); Link.Drop(); });
        }

        /// <summary>Switches it on again: it advertises and accepts a connection.</summary>
        public void PowerOn()
        {
            lock (gate) PoweredOn = true;
        }

        /// <summary>Bytes written by the phone: buffered until LF, one command per line.</summary>
        internal void Receive(byte[] bytes)
        {
            var lines = new List<string>();
            lock (gate)
            {
                foreach (var b in bytes)
                {
                    if (b != (byte)'\n') { input.Add(b); continue; }
                    lines.Add(Encoding.ASCII.GetString(input.ToArray()).TrimEnd('\r'));
                    input.Clear();
                }
            }
            foreach (var line in lines) OnRadio(() => Execute(line));
        }

        internal void OnLinkLost()
        {
            lock (gate)
            {
                IsArmed = false;
                input.Clear();
            }
        }

        private void LoadFactoryState()
        {
            lock (gate)
            {
                trace = Setting("RALVITRA_SIM_TRACE", "0") == "1";
                name = Setting("RALVITRA_SIM_NAME", "Ralvitra SIM");
                Uuid = Guid.TryParse(Setting("RALVITRA_SIM_UUID", ""), out var uuid) ? uuid : new Guid("5a1c0000-0000-4000-8000-000000000001");
                BatteryMillivolts = (int)Number("RALVITRA_SIM_BATTERY_MV", 3950);
                SoilModulusMpa = Number("RALVITRA_SIM_EMODULUS", 50);
                AdcSensitivity = Number("RALVITRA_SIM_ADC_SENSITIVITY", 2.5 / 32768);
                system = new Dictionary<string, string>
                {
                    ["SerialNumber"] = Setting("RALVITRA_SIM_SERIAL", "SIM-0001"),
                    ["LcellSn"] = Setting("RALVITRA_SIM_LCELL_SN", "LC-SIM-0001"),
                    ["Geo1Sn"] = Setting("RALVITRA_SIM_GEO1_SN", "G1-SIM-0001"),
                    ["Geo2Sn"] = Setting("RALVITRA_SIM_GEO2_SN", "G2-SIM-0001"),
                    ["Geo3Sn"] = Setting("RALVITRA_SIM_GEO3_SN", "G3-SIM-0001"),
                };
                program = new Dictionary<string, string>
                {
                    ["Version"] = "1.0.0",
                    ["UpdateDate"] = "2020-01-01",
                    ["TemperatureLevel"] = "21",
                };
                // ForceOffset is the load cell's zero reading in counts (the app adds it to the
                // trigger count); GeoSlope times the app's ADC sensitivity gives µm/s per count.
                calibration = new Dictionary<string, string>
                {
                    ["CalibrationDate"] = "2020-01-01",
                    ["Initials"] = "SIM",
                    ["ForceSlope"] = Format(ForceSlopeKn),
                    ["ForceOffset"] = Format(UnshuntedRef),
                };
                for (var i = 1; i <= 3; i++)
                {
                    calibration[$"GeoOffset {i}"] = Format(0);
                    calibration[$"GeoSlope {i}"] = Format(GeoVelocityPerCount / AdcSensitivity);
                    calibration[$"GeoDamping {i}"] = Format(GeoDampingRatio);
                    calibration[$"GeoResonanceFrequency {i}"] = Format(GeoResonanceHz);
                }
                DropCount = 0;
                PoweredOn = true;
                IsArmed = false;
                TriggerLevel = 0;
                PretriggerMs = 5;
                WindowMs = 60;
                Compression = 0;
                input.Clear();
            }
        }

        /// <summary>Runs one command line on the radio thread and answers it with one CRLF line.</summary>
        private void Execute(string line)
        {
            Log("<- " + line);
            var after = (Action)null;
            string reply;
            lock (gate) reply = Answer(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), ref after);
            SendLine(reply ?? "NAK " + line);
            after?.Invoke();
        }

        private string Answer(string[] t, ref Action after)
        {
            if (t.Length < 2) return null;
            var prop = t.Length > 2 ? t[2] : null;
            switch (t[0] + " " + t[1])
            {
                case "GET SYSTEM" when t.Length == 3:
                    return $"ACK SYSTEM {prop} {Value(system, prop)}";
                case "SET SYSTEM" when t.Length >= 4:
                    system[prop] = string.Join(" ", t.Skip(3));
                    return $"ACK SET SYSTEM {prop}";
                case "GET PROGRAM" when t.Length == 3:
                    var value = prop == "BvoltageLevel" ? BatteryMillivolts.ToString(CultureInfo.InvariantCulture)
                        : prop == "DropCount" ? DropCount.ToString(CultureInfo.InvariantCulture)
                        : Value(program, prop);
                    return $"ACK PROGRAM {prop} {value}";
                case "SET PROGRAM" when t.Length >= 4 && prop != "BvoltageLevel":
                    if (prop == "DropCount")
                    {
                        if (!int.TryParse(t[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var count)) return null;
                        DropCount = count;
                    }
                    else program[prop] = string.Join(" ", t.Skip(3));
                    return $"ACK SET PROGRAM {prop}";
                case "GET CALIBRATION" when t.Length == 3 || t.Length == 4:
                    // The position is never echoed: the app takes everything after 3 fields as the value.
                    return $"ACK CALIBRATION {prop} {Value(calibration, t.Length == 4 ? prop + " " + t[3] : prop)}";
                case "SET CALIBRATION" when t.Length == 4 || t.Length == 5:
                    calibration[t.Length == 5 ? prop + " " + t[3] : prop] = t[t.Length - 1];
                    return $"ACK SET CALIBRATION {prop}";
                case "SET WINDOW" when t.Length == 3 && int.TryParse(prop, out var window) && window > 0:
                    WindowMs = window;
                    return "ACK SET WINDOW";
                case "SET COMPRESSION" when t.Length == 3 && (prop == "0" || prop == "1"):
                    // Accepted, but this device always sends uncompressed frames (bytes 6-7 are 0 0).
                    Compression = int.Parse(prop);
                    return "ACK SET COMPRESSION";
                case "CTRL ARM" when t.Length == 4 && int.TryParse(t[2], out var trig)
                                    && double.TryParse(t[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var pretrig):
                    // The trigger count is kept but not enforced: every Drop while armed triggers.
                    TriggerLevel = trig;
                    PretriggerMs = Math.Max(0, pretrig);
                    IsArmed = true;
                    return "ACK CTRL ARM";
                case "CTRL ABORT" when t.Length == 2:
                    IsArmed = false;
                    return "ACK CTRL ABORT";
                case "CTRL TRIG" when t.Length == 2:
                    // A software trigger records the window now, with no load on the plate.
                    if (IsArmed)
                    {
                        var frame = BuildDropFrame(0);
                        IsArmed = false;
                        DropCount++;
                        after = () => Send(frame);
                    }
                    return "ACK CTRL TRIG";
                case "CTRL LED" when t.Length == 5 && t.Skip(2).All(v => int.TryParse(v, out _)):
                    return "ACK CTRL LED";
                case "CTRL POWEROFF" when t.Length == 2:
                    after = PowerDown;
                    return "ACK CTRL POWEROFF";
                case "CTRL RESET" when t.Length == 2:
                    IsArmed = false;
                    WindowMs = 60;
                    Compression = 0;
                    return "ACK CTRL RESET";
                default:
                    return null;
            }
        }

        /// <summary>
        /// One uncompressed frame: 8-byte header [cmd, version, 0, size hi, size lo, cmd, 0, 0]
        /// where size counts header and blocks; N blocks of big-endian int16 (LC, G1, G2, G3), one
        /// per 0.25 ms over the window; a block (shunted ref, unshunted ref, 0, 0, 0, 0); then the
        /// 12-byte trailer "ACK DATA OK\n".
        /// </summary>
        private byte[] BuildDropFrame(double peakForceKn)
        {
            var n = Math.Clamp((int)Math.Round(WindowMs / SampleIntervalMs), 8, 8000);
            var start = Math.Min(n - 1, (int)Math.Round(PretriggerMs / SampleIntervalMs));
            var pulse = (int)Math.Round(LoadPulseMs / SampleIntervalMs);
            Func<int, double> halfSine = i => i >= 0 && i <= pulse ? Math.Sin(Math.PI * i / pulse) : 0;

            // Load cell: counts above the zero reading, scaled by the shunt step.
            var countsPerKn = (ShuntedRef - UnshuntedRef) / ForceSlopeKn;
            var lc = Enumerable.Range(0, n).Select(i => Saturate(UnshuntedRef + peakForceKn * countsPerKn * halfSine(i - start))).ToArray();

            // Ground: an elastic half-space under a flexible plate. Centre deflection
            // f(1-v^2)pa/E, and (1-v^2)pa^2/(rE) at radius r, in µm (kPa, mm, MPa).
            var pressureKpa = peakForceKn / (Math.PI * Math.Pow(PlateRadiusMm / 1000.0, 2));
            var geo = new short[3][];
            for (var k = 0; k < 3; k++)
            {
                var r = GeophoneRadiusMm[k];
                var peakUm = r < 1
                    ? PlateStressFactor * (1 - Poisson * Poisson) * pressureKpa * PlateRadiusMm / SoilModulusMpa
                    : (1 - Poisson * Poisson) * pressureKpa * PlateRadiusMm * PlateRadiusMm / (r * SoilModulusMpa);
                var lag = (int)Math.Round((0.5 + r / SurfaceWaveMmPerMs) / SampleIntervalMs);
                var ground = Enumerable.Range(0, n).Select(i => peakUm * halfSine(i - start - lag)).ToArray();
                geo[k] = GeophoneCoilVelocity(ground).Select(v => Saturate(v / GeoVelocityPerCount)).ToArray();
            }

            var size = 8 + 8 * (n + 1);
            var frame = new List<byte>(size + 12) { 0x01, 0x01, 0x00, (byte)(size >> 8), (byte)size, 0x01, 0x00, 0x00 };
            for (var i = 0; i < n; i++)
            {
                foreach (var v in new[] { lc[i], geo[0][i], geo[1][i], geo[2][i] }) { frame.Add((byte)(v >> 8)); frame.Add((byte)v); }
            }
            frame.AddRange(new byte[] { ShuntedRef >> 8, ShuntedRef & 0xFF, UnshuntedRef >> 8, UnshuntedRef & 0xFF, 0, 0, 0, 0 });
            frame.AddRange(Encoding.ASCII.GetBytes("ACK DATA OK\n"));
            return frame.ToArray();
        }

        /// <summary>
        /// The geophone: a damped spring-mass whose coil velocity z' (µm/s) answers the ground
        /// displacement u (µm) by z'' + 2dw z' + w^2 z = -u''. Stepped implicitly at the sample
        /// rate with running sums, the same sums the app integrates with.
        /// </summary>
        private static double[] GeophoneCoilVelocity(double[] ground)
        {
            var dt = SampleIntervalMs / 1000.0;
            var w = 2 * Math.PI * GeoResonanceHz;
            var a = 2 * GeoDampingRatio * w;
            var b = w * w;
            double z = 0, zSum = 0, previous = 0;
            var velocity = new double[ground.Length];
            for (var i = 0; i < ground.Length; i++)
            {
                var groundVelocity = (ground[i] - previous) / dt;
                previous = ground[i];
                var v = (-groundVelocity - a * z - b * (zSum + dt * z)) / (1 + a * dt + b * dt * dt);
                z += dt * v;
                zSum += dt * z;
                velocity[i] = v;
            }
            return velocity;
        }

        private void OnRadio(Action action)
        {
            lock (radioGate)
            {
                radio = radio.ContinueWith(_ =>
                {
                    try { action(); }
                    catch (Exception ex) { Console.Error.WriteLine("SimulatedDeflectometer: " + ex); }
                }, TaskScheduler.Default);
            }
        }

        private void SendLine(string line)
        {
            Log("-> " + line);
            Send(Encoding.ASCII.GetBytes(line + "\r\n"));
        }

        /// <summary>Notifications of at most 20 bytes each, lost when no phone is connected.</summary>
        private void Send(byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i += PacketSize)
            {
                Link.Notify(bytes.Skip(i).Take(PacketSize).ToArray());
            }
        }

        private void Log(string text)
        {
            if (trace) Console.Error.WriteLine("[sim] " + text);
        }

        private static string Value(Dictionary<string, string> store, string key) =>
            store.TryGetValue(key, out var v) && v.Length > 0 ? v : "?";

        private static short Saturate(double v) => (short)Math.Clamp(Math.Round(v), short.MinValue, short.MaxValue);

        private static string Format(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        private static string Setting(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();
        }

        private static double Number(string name, double fallback) =>
            double.TryParse(Setting(name, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v > 0 ? v : fallback;
    }
}
