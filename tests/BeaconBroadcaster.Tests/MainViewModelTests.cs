using BeaconBroadcaster.Models;
using BeaconBroadcaster.ViewModels;
using System;
using Windows.Devices.Bluetooth;
using Xunit;

namespace BeaconBroadcaster.Tests
{
    // Shares the Bluetooth stand-in's static state with the service tests.
    [Collection("Bluetooth stand-in")]
    public class MainViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and replaces
        /// any adapter an earlier test left in the shared static.
        /// </summary>
        public MainViewModelTests()
        {
            BluetoothAdapter.Default = new BluetoothAdapter(true);
        }

        [Fact]
        public void StartsWithTheSampleBeaconAndChecksBluetooth()
        {
            var viewModel = new MainViewModel();

            Beacon sample = Assert.Single(viewModel.Beacons);
            Assert.Equal("Sample iBeacon", sample.Name);
            Assert.Equal("Ready", viewModel.StatusMessage);
            Assert.True(viewModel.IsBluetoothAvailable);

            // null stands for no adapter and the false flag for an adapter without Bluetooth LE.
            // Both cases must give the same unavailable state and message.
            foreach (var adapter in new[] { null, new BluetoothAdapter(false) })
            {
                BluetoothAdapter.Default = adapter;
                viewModel = new MainViewModel();
                Assert.False(viewModel.IsBluetoothAvailable);
                Assert.Equal("Bluetooth is not available on this device", viewModel.StatusMessage);
            }
        }

        [Fact]
        public void AddThenSaveKeepsTheNewBeaconSelected()
        {
            var viewModel = new MainViewModel();

            viewModel.AddBeaconCommand.Execute(null);

            Assert.Equal(2, viewModel.Beacons.Count);
            Beacon added = viewModel.SelectedBeacon;
            Assert.Same(viewModel.Beacons[1], added);
            // With the sample already in the list, the added beacon is the second one and carries
            // the number 2.
            Assert.Equal("New Beacon 2", added.Name);
            Assert.Equal(added.UUID.ToUpper(), added.UUID);
            Assert.True(Guid.TryParse(added.UUID, out _));
            Assert.True(viewModel.IsAddingNewBeacon);

            viewModel.SaveNewBeaconCommand.Execute(null);

            Assert.False(viewModel.IsAddingNewBeacon);
            Assert.Equal("Beacon saved.", viewModel.StatusMessage);
            // Saving must neither replace nor re-add the beacon, so the same instance stays
            // selected and the count stays at 2.
            Assert.Same(added, viewModel.SelectedBeacon);
            Assert.Equal(2, viewModel.Beacons.Count);
        }

        [Fact]
        public void DeleteMovesSelectionToTheFirstAndDisablesCommandsWhenEmpty()
        {
            var viewModel = new MainViewModel();
            Beacon sample = viewModel.Beacons[0];
            viewModel.AddBeaconCommand.Execute(null);

            // The added beacon is the current selection, so it is the one removed, and selection
            // falls back to the first remaining beacon, the sample.
            viewModel.DeleteBeaconCommand.Execute(null);

            Assert.Equal(new[] { sample }, viewModel.Beacons);
            Assert.Same(sample, viewModel.SelectedBeacon);
            Assert.Equal("Beacon deleted", viewModel.StatusMessage);

            // Deleting the sample empties the list. With nothing selected, every command that acts
            // on the selection must then report that it cannot run.
            viewModel.DeleteBeaconCommand.Execute(null);

            Assert.Empty(viewModel.Beacons);
            Assert.Null(viewModel.SelectedBeacon);
            Assert.False(viewModel.DeleteBeaconCommand.CanExecute(null));
            Assert.False(viewModel.ToggleBroadcastCommand.CanExecute(null));
            Assert.False(viewModel.GenerateUuidCommand.CanExecute(null));
        }

        [Fact]
        public void FavouritesComeFirstAndSearchNarrowsByNameIgnoringCase()
        {
            var viewModel = new MainViewModel();
            viewModel.AddBeaconCommand.Execute(null);
            viewModel.AddBeaconCommand.Execute(null);
            Beacon sample = viewModel.Beacons[0], second = viewModel.Beacons[1], third = viewModel.Beacons[2];

            // The beacon arrives as the command parameter, so a favourite can be toggled without
            // selecting it.
            viewModel.ToggleFavoriteCommand.Execute(third);

            Assert.True(third.IsFavorite);
            // The favourite sorts ahead, and the others keep their insertion order, sample before
            // second.
            Assert.Equal(new[] { third, sample, second }, viewModel.FilteredBeacons);

            // The mixed-case text still matches both "New Beacon" names but not the sample, and
            // the favourite stays first in the narrowed list.
            viewModel.SearchText = "new BEACON";
            Assert.Equal(new[] { third, second }, viewModel.FilteredBeacons);

            viewModel.SearchText = "";
            Assert.Equal(new[] { third, sample, second }, viewModel.FilteredBeacons);
        }

        [Fact]
        public void GenerateGivesTheSelectedBeaconANewUuid()
        {
            var viewModel = new MainViewModel();
            Beacon sample = viewModel.Beacons[0];
            viewModel.SelectedBeacon = sample;
            string oldUuid = sample.UUID;
            string changed = null;
            // Keeps the last property name the Beacon itself raises, proving the new UUID is
            // announced to bindings.
            sample.PropertyChanged += (s, e) => changed = e.PropertyName;

            Assert.True(viewModel.GenerateUuidCommand.CanExecute(null));
            viewModel.GenerateUuidCommand.Execute(null);

            Assert.NotEqual(oldUuid, sample.UUID);
            Assert.True(Guid.TryParse(sample.UUID, out _));
            Assert.Equal("UUID", changed);
        }
    }
}
