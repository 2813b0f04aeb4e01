/*
 * Window built from its XAML; the Done handler closes it, ending the caller's ShowDialog.
 */
using System.Windows;

namespace BeaconBroadcaster
{
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
