// Stand-in for Android.Bluetooth (classic RFCOMM). This machine has no classic radio, so
// DefaultAdapter is null, as on a phone without Bluetooth; the other types can never be obtained.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter => null;
        public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice>();
    }

    public class BluetoothDevice
    {
        BluetoothDevice() { }
        public string Name => null;
        public Android.OS.ParcelUuid[] GetUuids() => new Android.OS.ParcelUuid[0];
        public bool FetchUuidsWithSdp() => false;
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket();
    }

    public class BluetoothSocket
    {
        internal BluetoothSocket() { }
        public bool IsConnected => false;
        public Stream InputStream => Stream.Null;
        public Stream OutputStream => Stream.Null;
        public void Connect() => throw new IOException("no classic Bluetooth radio");
        public Task ConnectAsync() => Task.FromException(new IOException("no classic Bluetooth radio"));
        public void Close() { }
    }
}
