// Stands in for Plugin.BluetoothLE's device and GATT API (IDevice, IGattService,
// IGattCharacteristic, RegisterAndNotify): the phone's link to the simulated deflectometer,
// with its one transparent-UART service (a notify and a write characteristic).
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE
{
    /// <summary>Numbered like the app's ServiceState, which the app casts this to.</summary>
    public enum ConnectionStatus { Disconnected = 0, Disconnecting = 1, Connected = 3, Connecting = 4 }

    public enum ConnectionPriority { Normal, High, LowPower }

    public class ConnectionConfig
    {
        public bool AutoConnect { get; set; } = true;
        public ConnectionPriority AndroidConnectionPriority { get; set; } = ConnectionPriority.Normal;
    }

    public class CharacteristicGattResult
    {
        internal CharacteristicGattResult(byte[] data) { Data = data; }
        public byte[] Data { get; }
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Uuid { get; }
        ConnectionStatus Status { get; }
        void Connect(ConnectionConfig config = null);
        void CancelConnection();
        /// <summary>The current status at once, then every change.</summary>
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<string> WhenNameUpdated();
        /// <summary>Emits the service and completes; fails when not connected or not offered.</summary>
        IObservable<IGattService> GetKnownService(Guid serviceUuid);
    }

    public interface IGattService
    {
        /// <summary>Emits each offered characteristic among the uuids, then completes.</summary>
        IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);
    }

    public interface IGattCharacteristic
    {
        /// <summary>Emits one result when the peripheral took the bytes; fails otherwise.</summary>
        IObservable<CharacteristicGattResult> Write(byte[] value);
    }

    public static class DeviceExtensions
    {
        public static bool IsConnected(this IDevice device) => device.Status == ConnectionStatus.Connected;

        public static bool IsDisconnected(this IDevice device) => device.Status == ConnectionStatus.Disconnected;

        public static IObservable<IDevice> WhenDisconnected(this IDevice device) =>
            device.WhenStatusChanged().Where(s => s == ConnectionStatus.Disconnected).Select(_ => device);
    }

    /// <summary>
    /// RegisterAndNotify ignores both flags in this stub and just shares the link's one
    /// notification subject. The library uses useIndicationIfAvailable to choose indications and
    /// autoCleanup to switch notifications off when the subscription is disposed.
    /// </summary>
    public static class CharacteristicExtensions
    {
        /// <summary>The peripheral's notifications on this characteristic, one result per packet.</summary>
        public static IObservable<CharacteristicGattResult> RegisterAndNotify(this IGattCharacteristic characteristic,
            bool useIndicationIfAvailable = false, bool autoCleanup = true) =>
            characteristic is GattCharacteristic c && c.CanNotify
                ? c.Link.Notifications.AsObservable()
                : Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("This characteristic does not notify"));
    }

    /// <summary>The phone-side handle of the one peripheral, and the radio link to it.</summary>
    internal sealed class DeviceLink : IDevice
    {
        private static readonly TimeSpan ConnectTime = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan DisconnectTime = TimeSpan.FromMilliseconds(50);

        private readonly object gate = new object();
        private readonly BehaviorSubject<ConnectionStatus> status = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        private readonly GattService service;

        public DeviceLink(SimulatedDeflectometer peripheral)
        {
            Peripheral = peripheral;
            service = new GattService(this);
        }

        public SimulatedDeflectometer Peripheral { get; }
        public Subject<CharacteristicGattResult> Notifications { get; } = new Subject<CharacteristicGattResult>();
        public volatile bool RadioPowered = true;

        public string Name => Peripheral.Name;
        public Guid Uuid => Peripheral.Uuid;
        public ConnectionStatus Status => status.Value;

        /// <summary>
        /// Connect ignores its config in this stub, and the link simply comes up 100 ms later if
        /// the radio and the peripheral are on. The library instead hands AutoConnect and the
        /// connection priority to the platform's connect call.
        /// </summary>
        public void Connect(ConnectionConfig config = null)
        {
            lock (gate)
            {
                if (Status == ConnectionStatus.Connected || Status == ConnectionStatus.Connecting) return;
                status.OnNext(ConnectionStatus.Connecting);
            }
            _ = Task.Delay(ConnectTime).ContinueWith(_ =>
            {
                lock (gate)
                {
                    if (Status != ConnectionStatus.Connecting) return;
                    // A radio that is off, or a peripheral that is off, never answers.
                    status.OnNext(RadioPowered && Peripheral.Advertising ? ConnectionStatus.Connected : ConnectionStatus.Disconnected);
                }
            });
        }

        public void CancelConnection()
        {
            lock (gate)
            {
                if (Status == ConnectionStatus.Disconnected || Status == ConnectionStatus.Disconnecting) return;
                status.OnNext(ConnectionStatus.Disconnecting);
            }
            _ = Task.Delay(DisconnectTime).ContinueWith(_ => Drop());
        }

        /// <summary>The link is gone at once (cancelled, radio off, or the peripheral powered down).</summary>
        public void Drop()
        {
            lock (gate)
            {
                if (Status == ConnectionStatus.Disconnected) return;
                status.OnNext(ConnectionStatus.Disconnected);
            }
            Peripheral.OnLinkLost();
        }

        public IObservable<ConnectionStatus> WhenStatusChanged() => status.AsObservable();

        public IObservable<string> WhenNameUpdated() => Peripheral.NameUpdated.AsObservable();

        public IObservable<IGattService> GetKnownService(Guid serviceUuid) => Observable.Defer(() =>
            !this.IsConnected() ? Observable.Throw<IGattService>(new InvalidOperationException("The device is not connected"))
            : serviceUuid != SimulatedDeflectometer.ServiceUuid ? Observable.Throw<IGattService>(new ArgumentException($"The device offers no service {serviceUuid}"))
            : Observable.Return<IGattService>(service));

        /// <summary>Sends one packet from the peripheral; lost when the link is down.</summary>
        public void Notify(byte[] packet)
        {
            if (this.IsConnected()) Notifications.OnNext(new CharacteristicGattResult(packet));
        }
    }

    internal sealed class GattService : IGattService
    {
        private readonly GattCharacteristic[] characteristics;

        public GattService(DeviceLink link)
        {
            characteristics = new[]
            {
                new GattCharacteristic(link, SimulatedDeflectometer.NotifyCharacteristicUuid, canWrite: false, canNotify: true),
                new GattCharacteristic(link, SimulatedDeflectometer.WriteCharacteristicUuid, canWrite: true, canNotify: false),
            };
            Link = link;
        }

        public DeviceLink Link { get; }

        public IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds) => Observable.Defer(() =>
        {
            if (!Link.IsConnected()) return Observable.Throw<IGattCharacteristic>(new InvalidOperationException("The device is not connected"));
            var found = characteristics.Where(c => characteristicIds.Contains(c.Uuid)).ToArray();
            return found.Length == 0
                ? Observable.Throw<IGattCharacteristic>(new ArgumentException("The service offers none of these characteristics"))
                : found.ToObservable();
        });
    }

    internal sealed class GattCharacteristic : IGattCharacteristic
    {
        public GattCharacteristic(DeviceLink link, Guid uuid, bool canWrite, bool canNotify)
        {
            Link = link;
            Uuid = uuid;
            CanWrite = canWrite;
            CanNotify = canNotify;
        }

        public DeviceLink Link { get; }
        public Guid Uuid { get; }
        public bool CanWrite { get; }
        public bool CanNotify { get; }

        public IObservable<CharacteristicGattResult> Write(byte[] value) => Observable.Defer(() =>
        {
            if (!CanWrite) return Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("This characteristic is not writable"));
            if (!Link.IsConnected()) return Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("The device is not connected"));
            var copy = (byte[])value.Clone();
            Link.Peripheral.Receive(copy);
            // The write response comes back later from the radio, never during the call.
            return Observable.Return(new CharacteristicGattResult(copy), System.Reactive.Concurrency.TaskPoolScheduler.Default);
        });
    }
}
