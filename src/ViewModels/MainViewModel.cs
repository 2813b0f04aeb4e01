/*
 * Holds the beacon list and selection that the main window binds to, and turns its commands into
 * calls on the Bluetooth service, which starts or stops one publisher per beacon. FilteredBeacons
 * and ActiveBeaconCount are recomputed on each read, so each method that changes beacons,
 * favourites, activity or search text raises their change notices itself. Status text reports each
 * outcome, and broadcasting errors also show a message box.
 */
using BeaconBroadcaster.Models;
using BeaconBroadcaster.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace BeaconBroadcaster.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private readonly WindowsBluetoothService _bluetoothService;
        private Beacon _selectedBeacon;
        private string _statusMessage = "Ready";
        /// <summary>
        /// Starts true and stays so until the asynchronous check started in the constructor
        /// finishes.
        /// </summary>
        private bool _isBluetoothAvailable = true;
        /// <summary>
        /// Set by AddBeacon and cleared by SaveNewBeacon.
        /// </summary>
        private bool _isAddingNewBeacon = false;

        public ObservableCollection<Beacon> Beacons { get; }

        public Beacon SelectedBeacon
        {
            get => _selectedBeacon;
            set
            {
                // Assigning an equal value raises nothing, which is why ToggleBroadcast raises
                // SelectedBeacon itself after changing the beacon's state.
                if (_selectedBeacon != value)
                {
                    _selectedBeacon = value;
                    OnPropertyChanged(nameof(SelectedBeacon));
                }
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public bool IsBluetoothAvailable
        {
            get => _isBluetoothAvailable;
            set => SetProperty(ref _isBluetoothAvailable, value);
        }

        public bool IsAddingNewBeacon
        {
            get => _isAddingNewBeacon;
            set => SetProperty(ref _isAddingNewBeacon, value);
        }

        /// <summary>
        /// Favourites come first, then the rest, each group in collection order; a non-blank search
        /// keeps only names containing it, ignoring case. Example: Door, Desk (favourite) and Hall
        /// with search "d" give Desk, Door.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Beacon> FilteredBeacons
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    return Beacons.Where(b => b.IsFavorite).Concat(Beacons.Where(b => !b.IsFavorite));
                }
                return Beacons.Where(b => b.IsFavorite && (b.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
                              .Concat(Beacons.Where(b => !b.IsFavorite && (b.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)));
            }
        }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            set
            {
                // FilteredBeacons depends on the search text, so it is announced only when
                // SetProperty reports a real change.
                if (SetProperty(ref _searchText, value))
                {
                    OnPropertyChanged(nameof(FilteredBeacons));
                }
            }
        }

        /// <summary>
        /// Counted on each read; callers raise its change after altering IsActive or removing a
        /// beacon.
        /// </summary>
        public int ActiveBeaconCount => Beacons.Count(b => b.IsActive);

        public ICommand AddBeaconCommand { get; }
        public ICommand DeleteBeaconCommand { get; }
        public ICommand ToggleBroadcastCommand { get; }
        public ICommand ToggleBroadcastFromListCommand { get; }
        public ICommand SaveNewBeaconCommand { get; }
        public ICommand ToggleFavoriteCommand { get; }
        public ICommand GenerateUuidCommand { get; }

        public MainViewModel()
        {
            _bluetoothService = new WindowsBluetoothService();

            Beacons = new ObservableCollection<Beacon>
            {
                new Beacon
                {
                    Name = "Sample iBeacon",
                    UUID = "E2C56DB5-DFFB-48D2-B060-D0F5A71096E0",
                    Major = 100,
                    Minor = 1,
                    TxPower = -59
                }
            };

            AddBeaconCommand = new RelayCommand(AddBeacon);
            // CanExecute for these is false while no beacon is selected, and the handlers also
            // check for null.
            DeleteBeaconCommand = new RelayCommand(DeleteBeacon, () => SelectedBeacon != null);
            ToggleBroadcastCommand = new RelayCommand(ToggleBroadcast, () => SelectedBeacon != null);

            // Command for the toggle button in the list
            ToggleBroadcastFromListCommand = new RelayCommand<Beacon>(ToggleBroadcastFromList);

            SaveNewBeaconCommand = new RelayCommand(SaveNewBeacon);
            ToggleFavoriteCommand = new RelayCommand<Beacon>(ToggleFavorite);
            GenerateUuidCommand = new RelayCommand(GenerateUuid, () => SelectedBeacon != null);

            // Not awaited: the constructor returns before the check completes, and the result
            // arrives later through IsBluetoothAvailable and StatusMessage.
            CheckBluetoothAvailability();
        }

        private void GenerateUuid()
        {
            if (SelectedBeacon != null)
            {
                // Upper-case text of a new random GUID, the same form AddBeacon uses.
                SelectedBeacon.UUID = Guid.NewGuid().ToString().ToUpper();
            }
        }

        private async void CheckBluetoothAvailability()
        {
            IsBluetoothAvailable = await _bluetoothService.IsBluetoothAvailableAsync();

            if (!IsBluetoothAvailable)
            {
                StatusMessage = "Bluetooth is not available on this device";
            }
        }

        /// <summary>
        /// The name counts from the current total, so with one beacon present the new one is "New
        /// Beacon 2".
        /// </summary>
        private void AddBeacon()
        {
            var newBeacon = new Beacon
            {
                Name = $"New Beacon {Beacons.Count + 1}",
                UUID = Guid.NewGuid().ToString().ToUpper(),
                Major = 1,
                Minor = 1,
                TxPower = -59,
                IsActive = false
            };

            // The beacon joins the collection at once; SaveNewBeacon only clears the adding state.
            Beacons.Add(newBeacon);
            SelectedBeacon = newBeacon;
            IsAddingNewBeacon = true;
            OnPropertyChanged(nameof(FilteredBeacons));
            StatusMessage = "New beacon added. Click 'Add' to save.";
        }

        /// <summary>
        /// Leaves the adding state, re-adds the selection if it is no longer in the list, and then
        /// selects the last beacon in the collection, which after AddBeacon is the one just added.
        /// </summary>
        public void SaveNewBeacon()
        {
            IsAddingNewBeacon = false;
            StatusMessage = "Beacon saved.";

            // Ensure beacon is in collection
            if (SelectedBeacon != null && !Beacons.Contains(SelectedBeacon))
            {
                Beacons.Add(SelectedBeacon);
            }

            OnPropertyChanged(nameof(Beacons));
            OnPropertyChanged(nameof(FilteredBeacons));
            SelectedBeacon = Beacons.LastOrDefault();
        }

        private async void DeleteBeacon()
        {
            if (SelectedBeacon == null) return;

            // An active beacon's publisher is stopped first, since removing it from the list alone
            // would leave its advertisement running.
            if (SelectedBeacon.IsActive)
            {
                await _bluetoothService.StopBroadcastingAsync(SelectedBeacon);
            }

            Beacons.Remove(SelectedBeacon);
            // Selection falls back to the first remaining beacon, or null when the list is empty,
            // which makes the selection-bound commands' CanExecute false.
            SelectedBeacon = Beacons.FirstOrDefault();
            StatusMessage = "Beacon deleted";
            OnPropertyChanged(nameof(ActiveBeaconCount));
            OnPropertyChanged(nameof(FilteredBeacons));
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and any failure must be handled inside;
        /// ToggleBroadcastFromList regains control at the first await that yields.
        /// </summary>
        private async void ToggleBroadcast()
        {
            if (SelectedBeacon == null) return;

            try
            {
                if (SelectedBeacon.IsActive)
                {
                    bool success = await _bluetoothService.StopBroadcastingAsync(SelectedBeacon);
                    if (success)
                    {
                        SelectedBeacon.IsActive = false;
                        StatusMessage = $"Stopped broadcasting {SelectedBeacon.Name}";
                        OnPropertyChanged(nameof(ActiveBeaconCount));
                    }
                }
                else
                {
                    // A failure in the service arrives as a faulted task, so this await throws and
                    // the catch below reports its message.
                    bool success = await _bluetoothService.StartBroadcastingAsync(SelectedBeacon);
                    if (success)
                    {
                        SelectedBeacon.IsActive = true;
                        StatusMessage = $"Broadcasting {SelectedBeacon.Name}";
                        OnPropertyChanged(nameof(ActiveBeaconCount));
                    }
                    else
                    {
                        StatusMessage = "Failed to start broadcasting. Check Bluetooth permissions.";
                    }
                }

                // Raised so that bindings through SelectedBeacon re-read the beacon even though
                // the reference is unchanged.
                OnPropertyChanged(nameof(SelectedBeacon));
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
                System.Windows.MessageBox.Show($"Broadcasting error: {ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Selects the row's beacon first because ToggleBroadcast acts only on SelectedBeacon.
        /// </summary>
        private void ToggleBroadcastFromList(Beacon beacon)
        {
            if (beacon == null)
                return;

            // Set this beacon as selected for UI context
            SelectedBeacon = beacon;

            ToggleBroadcast();
        }
        private void ToggleFavorite(Beacon beacon)
        {
            if (beacon == null) return;
            // Flipping the flag moves the beacon between the favourite and non-favourite groups of
            // FilteredBeacons, hence the change notice.
            beacon.IsFavorite = !beacon.IsFavorite;
            OnPropertyChanged(nameof(FilteredBeacons));
        }
    }
}
