// Stands in for Plugin.BluetoothLE's adapter API (CrossBleAdapter, IAdapter, scanning): the
// phone's Bluetooth radio. The only peripheral in range is SimulatedDeflectometer.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, Resetting, Unsupported, Unauthorized, PoweredOff, PoweredOn }

    public enum BleScanType { Background, LowPowered, Balanced, LowLatency }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; } = BleScanType.Balanced;
    }

    /// <summary>One advertisement heard during a scan.</summary>
    public interface IScanResult
    {
        IDevice Device { get; }
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        void SetAdapterState(bool enable);
        void StopScan();
        IObservable<IEnumerable<IDevice>> GetPairedDevices();
        IObservable<IScanResult> Scan(ScanConfig config = null);
    }

    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; } = new Adapter(SimulatedDeflectometer.Current);
    }

    public static class AdapterExtensions
    {
        /// <summary>An app may switch this radio on and off (as on Android).</summary>
        public static bool CanControlAdapterState(this IAdapter adapter) => adapter is Adapter;
    }

    internal sealed class Adapter : IAdapter
    {
        // The first advertisement is heard this long after a scan starts, then one per interval.
        private static readonly TimeSpan FirstAdvertisement = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromSeconds(1);

        private readonly SimulatedDeflectometer peripheral;
        private readonly Subject<bool> scanStopped = new Subject<bool>();
        private volatile AdapterStatus status = AdapterStatus.PoweredOn;

        public Adapter(SimulatedDeflectometer peripheral)
        {
            this.peripheral = peripheral;
        }

        public AdapterStatus Status => status;

        public void SetAdapterState(bool enable)
        {
            status = enable ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff;
            peripheral.Link.RadioPowered = enable;
            if (!enable)
            {
                StopScan();
                peripheral.Link.Drop();
            }
        }

        public void StopScan() => scanStopped.OnNext(true);

        /// <summary>Bonded devices: the deflectometer is never bonded, so the list is empty.</summary>
        public IObservable<IEnumerable<IDevice>> GetPairedDevices() =>
            Observable.Return(Enumerable.Empty<IDevice>());

        /// <summary>
        /// Hot until StopScan or disposal: the deflectometer's advertisement, heard while it is
        /// powered on, first after 300 ms and then once a second.
        /// </summary>
        public IObservable<IScanResult> Scan(ScanConfig config = null) => Observable.Defer(() =>
            status != AdapterStatus.PoweredOn
                ? Observable.Throw<IScanResult>(new InvalidOperationException("The Bluetooth adapter is not powered on"))
                : Observable.Timer(FirstAdvertisement, AdvertisingInterval)
                    .Where(_ => peripheral.Advertising && status == AdapterStatus.PoweredOn)
                    .Select(_ => (IScanResult)new ScanResult(peripheral.Link))
                    .TakeUntil(scanStopped));

        private sealed class ScanResult : IScanResult
        {
            public ScanResult(IDevice device) { Device = device; }
            public IDevice Device { get; }
        }
    }
}
