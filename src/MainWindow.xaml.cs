/*
 * Main window code-behind that opens the about dialog as a modal child and replaces the beacon
 * list's wheel scrolling with a fixed 48-unit step, applied to the ScrollViewer found inside the
 * list box's visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BeaconBroadcaster
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the dialog to this window, and ShowDialog blocks here until the dialog
            // closes.
            AboutDialog aboutDialog = new AboutDialog { Owner = this };
            aboutDialog.ShowDialog();
        }

        private void BeaconListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
            {
                var scrollViewer = GetScrollViewer(listBox);
                if (scrollViewer != null)
                {
                    // A negative Delta means the wheel turned toward the user, so the view moves
                    // down; each event moves exactly 48 units whatever the Delta's size.
                    if (e.Delta < 0)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 48);
                    }
                    else
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 48);
                    }
                    // Marking the event handled stops the list box from also applying its own
                    // wheel scrolling on top of this step.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// including the element itself, or null when the subtree contains none.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer scrollViewer)
                return scrollViewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = GetScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (child != null)
                    return child;
            }
            return null;
        }
    }
}
