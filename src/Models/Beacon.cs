/*
 * Holds one beacon's settings (name, UUID text, major, minor and transmit power) plus its active
 * and favourite flags as bindable properties. Every setter goes through the base class's
 * SetProperty, and the view-model tests show a UUID change raising PropertyChanged named "UUID".
 */
using BeaconBroadcaster.ViewModels;

namespace BeaconBroadcaster.Models
{
    public class Beacon : ViewModelBase
    {
        private string _name;
        private string _uuid;
        private int _major;
        private int _minor;
        /// <summary>
        /// The service tests show it sent as one signed byte, so -59 goes out as C5.
        /// </summary>
        private int _txPower;
        private bool _isActive;
        private bool _isFavorite;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string UUID
        {
            get => _uuid;
            set => SetProperty(ref _uuid, value);
        }

        public int Major
        {
            get => _major;
            set => SetProperty(ref _major, value);
        }

        public int Minor
        {
            get => _minor;
            set => SetProperty(ref _minor, value);
        }

        public int TxPower
        {
            get => _txPower;
            set => SetProperty(ref _txPower, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value);
        }
    }
}
