// Stand-in for the part of the Windows Bluetooth LE advertising API that WindowsBluetoothService
// calls, so that its code runs on Linux. Compiled only into the test build; the program itself
// uses the real Windows API. Nothing is sent over the air: started publishers are kept in a list.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        // What GetDefaultAsync hands back; a test sets null for no adapter, or one without LE.
        public static BluetoothAdapter Default { get; set; } = new BluetoothAdapter(true);

        public BluetoothAdapter(bool isLowEnergySupported)
        {
            IsLowEnergySupported = isLowEnergySupported;
        }

        public bool IsLowEnergySupported { get; }

        public static Task<BluetoothAdapter> GetDefaultAsync() => Task.FromResult(Default);
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public class BluetoothLEManufacturerData
    {
        public ushort CompanyId { get; set; }
        public byte[] Data { get; set; }
    }

    public class BluetoothLEAdvertisement
    {
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; } = new List<BluetoothLEManufacturerData>();
    }

    public class BluetoothLEAdvertisementPublisher
    {
        // The publishers on air: Start adds, Stop removes.
        public static List<BluetoothLEAdvertisementPublisher> OnAir { get; } = new();

        public BluetoothLEAdvertisementPublisher(BluetoothLEAdvertisement advertisement)
        {
            Advertisement = advertisement;
        }

        public BluetoothLEAdvertisement Advertisement { get; }
        public bool UseExtendedAdvertisement { get; set; }

        public void Start()
        {
            if (!OnAir.Contains(this))
            {
                OnAir.Add(this);
            }
        }

        public void Stop() => OnAir.Remove(this);
    }
}

namespace Windows.Storage.Streams
{
    public class DataWriter
    {
        private readonly List<byte> _bytes = new();

        public void WriteBytes(byte[] value) => _bytes.AddRange(value);

        public byte[] DetachBuffer()
        {
            byte[] buffer = _bytes.ToArray();
            _bytes.Clear();
            return buffer;
        }
    }
}
