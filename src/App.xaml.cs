using System.Windows;

namespace BeaconBroadcaster
{
    public partial class App : Application
    {

    }
}
