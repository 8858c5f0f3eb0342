// Stands in for Plugin.Geolocator (+ .Abstractions): the GPS fix is the setting
// RALVITRA_GPS="lat,lon[,alt]" (decimal degrees, metres), read each time a position is wanted.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync();
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    internal sealed class GeolocatorImplementation : IGeolocator
    {
        private readonly object gate = new object();
        private Timer timer;
        private Position lastSent;
        private double minDistance;

        /// <summary>
        /// This stub only stores the value, and no reading depends on it, since the fix from
        /// RALVITRA_GPS has no accuracy. In the plugin, the value sets the accuracy asked of the
        /// location provider.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening { get { lock (gate) return timer != null; } }
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>The current fix; throws when RALVITRA_GPS is unset or not "lat,lon[,alt]".</summary>
        public Task<Position> GetPositionAsync()
        {
            var p = Read();
            return p != null ? Task.FromResult(p)
                : Task.FromException<Position>(new InvalidOperationException("No GPS fix: set RALVITRA_GPS=\"lat,lon[,alt]\"."));
        }

        /// <summary>Polls the setting every minimumTime and raises PositionChanged (on the main
        /// thread when Forms runs) for the first fix and then each move of at least minimumDistance metres.</summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            // includeHeading has no effect in this stub. Its Position carries only latitude,
            // longitude and altitude, while the plugin's Position also has heading and speed.
            lock (gate)
            {
                if (timer != null) return Task.FromResult(false);
                minDistance = Math.Max(0, minimumDistance);
                lastSent = null;
                var period = minimumTime < TimeSpan.FromMilliseconds(100) ? TimeSpan.FromMilliseconds(100) : minimumTime;
                timer = new Timer(_ => Tick(), null, TimeSpan.Zero, period);
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (gate) { timer?.Dispose(); timer = null; }
            return Task.FromResult(true);
        }

        private void Tick()
        {
            var p = Read();
            if (p == null) return;
            lock (gate)
            {
                if (timer == null || (lastSent != null && Meters(lastSent, p) < minDistance)) return;
                lastSent = p;
            }
            void Raise() => PositionChanged?.Invoke(this, new PositionEventArgs(p));
            try { Xamarin.Forms.Device.BeginInvokeOnMainThread(Raise); }
            catch (InvalidOperationException) { Raise(); } // Forms not initialised: no main thread to go to
        }

        private static Position Read()
        {
            var parts = (Environment.GetEnvironmentVariable("RALVITRA_GPS") ?? "").Split(',');
            if (parts.Length < 2 || parts.Length > 3) return null;
            var v = new double[3];
            for (var i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) || double.IsNaN(v[i]) || double.IsInfinity(v[i]))
                    return null;
            if (Math.Abs(v[0]) > 90 || Math.Abs(v[1]) > 180) return null;
            return new Position { Latitude = v[0], Longitude = v[1], Altitude = v[2] };
        }

        // Great-circle (haversine) distance in metres.
        private static double Meters(Position a, Position b)
        {
            double R(double d) => d * Math.PI / 180;
            var h = Math.Pow(Math.Sin(R(b.Latitude - a.Latitude) / 2), 2) +
                    Math.Cos(R(a.Latitude)) * Math.Cos(R(b.Latitude)) * Math.Pow(Math.Sin(R(b.Longitude - a.Longitude) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
