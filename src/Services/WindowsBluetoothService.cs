using BeaconBroadcaster.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;

namespace BeaconBroadcaster.Services
{
    public class WindowsBluetoothService
    {
        /// <summary>
        /// Publishers are keyed by Beacon instance, so stopping only finds a publisher started for
        /// that same object.
        /// </summary>
        private readonly Dictionary<Beacon, BluetoothLEAdvertisementPublisher> _publishers = new();

        public async Task<bool> IsBluetoothAvailableAsync()
        {
            try
            {
                BluetoothAdapter adapter = await BluetoothAdapter.GetDefaultAsync();
                // An adapter without Low Energy support counts as unavailable, and so does any
                // failure during the lookup.
                return adapter != null && adapter.IsLowEnergySupported;
            }
            catch
            {
                return false;
            }
        }

        public Task<bool> StartBroadcastingAsync(Beacon beacon)
        {
            try
            {
                // Stop existing broadcast if any
                if (_publishers.TryGetValue(beacon, out var existingPublisher))
                {
                    existingPublisher.Stop();
                    _publishers.Remove(beacon);
                }

                var advertisement = new BluetoothLEAdvertisement();
                byte[] beaconData = CreateiBeaconData(beacon);

                BluetoothLEManufacturerData manufacturerData = new BluetoothLEManufacturerData
                {
                    CompanyId = 0x004C,
                    Data = GetDataWriter(beaconData).DetachBuffer()
                };

                advertisement.ManufacturerData.Add(manufacturerData);
                var publisher = new BluetoothLEAdvertisementPublisher(advertisement)
                {
                    UseExtendedAdvertisement = false
                };

                publisher.Start();
                _publishers[beacon] = publisher;
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // The fault is handed on so the caller's error handler shows its real message.
                return Task.FromException<bool>(ex);
            }
        }

        public Task<bool> StopBroadcastingAsync(Beacon beacon)
        {
            try
            {
                if (_publishers.TryGetValue(beacon, out var publisher))
                {
                    publisher.Stop();
                    _publishers.Remove(beacon);
                }
                // Stopping a beacon that has no publisher still counts as success.
                return Task.FromResult(true);
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        public void StopAll()
        {
            foreach (var publisher in _publishers.Values)
            {
                // Publishers are stopped before the dictionary is cleared, so none is left running
                // without a reference.
                publisher.Stop();
            }
            _publishers.Clear();
        }

        private byte[] CreateiBeaconData(Beacon beacon)
        {
            // The payload is 23 bytes: 2 header bytes, 16 UUID bytes, 2 Major bytes, 2 Minor bytes
            // and 1 TxPower byte.
            byte[] data = new byte[23];
            data[0] = 0x02;
            data[1] = 0x15;

            // Get UUID bytes with proper byte order conversion
            // iBeacon UUIDs are sent in big-endian format,
            // but .NET's Guid.ToByteArray() returns the first three groups in little-endian ordering
            Guid uuid = Guid.Parse(beacon.UUID);
            // Guid.Parse throws on a malformed UUID; the caller's catch hands that fault on.
            byte[] uuidBytes = uuid.ToByteArray();

            // Convert to iBeacon byte order (big-endian)
            // Guid.ToByteArray() order: [0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15]
            // Group1: [0,1,2,3], Group2: [4,5], Group3: [6,7], Group4: [8-15]
            // Target order: Group1 reversed, Group2 reversed, Group3 reversed, Group4 unchanged
            byte[] iBeaconUuidBytes = new byte[16]
            {
                 uuidBytes[3], uuidBytes[2], uuidBytes[1], uuidBytes[0],  // Group1 reversed
                 uuidBytes[5], uuidBytes[4],                             // Group2 reversed
                 uuidBytes[7], uuidBytes[6],                             // Group3 reversed  
                 uuidBytes[8], uuidBytes[9],                             // Group4 unchanged
                 uuidBytes[10], uuidBytes[11], uuidBytes[12], uuidBytes[13], uuidBytes[14], uuidBytes[15]
            };

            Array.Copy(iBeaconUuidBytes, 0, data, 2, 16);

            // Major and Minor go out big-endian, high byte first; Major 100 becomes 0x00, 0x64.
            // Only the low 16 bits of each are sent.
            data[18] = (byte)(beacon.Major >> 8);
            data[19] = (byte)(beacon.Major & 0xFF);
            data[20] = (byte)(beacon.Minor >> 8);
            data[21] = (byte)(beacon.Minor & 0xFF);
            // The cast keeps the two's-complement low byte, so a TxPower of -59 is sent as 0xC5.
            data[22] = (byte)beacon.TxPower;

            return data;
        }

        private DataWriter GetDataWriter(byte[] data)
        {
            var writer = new DataWriter();
            writer.WriteBytes(data);
            return writer;
        }
    }
}
