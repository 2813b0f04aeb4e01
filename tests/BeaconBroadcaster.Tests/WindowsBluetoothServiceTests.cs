using BeaconBroadcaster.Models;
using BeaconBroadcaster.Services;
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Advertisement;
using Xunit;

namespace BeaconBroadcaster.Tests
{
    [Collection("Bluetooth stand-in")]
    public class WindowsBluetoothServiceTests
    {
        private readonly WindowsBluetoothService _service = new();

        public WindowsBluetoothServiceTests()
        {
            BluetoothLEAdvertisementPublisher.OnAir.Clear();
        }

        /// <summary>
        /// Builds a new object on every call, so two calls give two distinct beacons with equal
        /// settings.
        /// </summary>
        private static Beacon SampleBeacon() => new Beacon
        {
            Name = "Sample iBeacon",
            UUID = "E2C56DB5-DFFB-48D2-B060-D0F5A71096E0",
            Major = 100,
            Minor = 1,
            TxPower = -59
        };

        [Fact]
        public async Task StartPutsTheIBeaconPayloadOnAirAndStopTakesItOff()
        {
            Beacon beacon = SampleBeacon();

            Assert.True(await _service.StartBroadcastingAsync(beacon));

            var publisher = Assert.Single(BluetoothLEAdvertisementPublisher.OnAir);
            Assert.False(publisher.UseExtendedAdvertisement);
            var data = Assert.Single(publisher.Advertisement.ManufacturerData);
            // 0x004C is the company identifier that iBeacon manufacturer data carries.
            Assert.Equal(0x004C, data.CompanyId);
            // 02 and 15 give the iBeacon type and its 21-byte length. They are followed by the 16
            // UUID bytes in written order, major 100 as 0064, minor 1 as 0001, and TxPower -59 as
            // the byte C5.
            Assert.Equal("0215E2C56DB5DFFB48D2B060D0F5A71096E000640001C5", Convert.ToHexString(data.Data));

            // Starting an already broadcasting beacon again succeeds and swaps its publisher: one
            // stays on air, but it is a new one.
            Assert.True(await _service.StartBroadcastingAsync(beacon));
            Assert.NotSame(publisher, Assert.Single(BluetoothLEAdvertisementPublisher.OnAir));

            Assert.True(await _service.StopBroadcastingAsync(beacon));
            Assert.Empty(BluetoothLEAdvertisementPublisher.OnAir);
        }

        [Fact]
        public async Task StopAllTakesEveryBeaconOffAndStoppingAnUnstartedBeaconSucceeds()
        {
            // Two separate objects with identical settings give two publishers on air, not one.
            await _service.StartBroadcastingAsync(SampleBeacon());
            await _service.StartBroadcastingAsync(SampleBeacon());
            Assert.Equal(2, BluetoothLEAdvertisementPublisher.OnAir.Count);

            _service.StopAll();

            Assert.Empty(BluetoothLEAdvertisementPublisher.OnAir);
            // Stopping a beacon that was never started still returns true.
            Assert.True(await _service.StopBroadcastingAsync(SampleBeacon()));
        }

        [Fact]
        public async Task MalformedUuidFaultsWithItsOwnErrorAndPutsNothingOnAir()
        {
            Beacon beacon = SampleBeacon();
            beacon.UUID = "not-a-uuid";

            // A bad UUID makes the call fault with FormatException itself, rather than returning
            // false, and nothing is left on air.
            await Assert.ThrowsAsync<FormatException>(() => _service.StartBroadcastingAsync(beacon));
            Assert.Empty(BluetoothLEAdvertisementPublisher.OnAir);
        }
    }
}
