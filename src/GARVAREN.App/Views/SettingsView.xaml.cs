using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {

        public SettingsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This function code has to be kept in cs code here to
        /// bind scroll events on the scroll viewer which doesnt have property
        /// of binding to viewmodel.
        /// When scrolled with mouse over that area, scrolling should
        /// happen or othervise scrolling happens for whole scrollviewer.
        /// </summary>
        private void TS_PreviewMouseWheel(object sender,MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            // Rolling the wheel toward the user gives a negative Delta, so subtracting it moves
            // down. For example, Delta -120 at offset 300 targets 420.
            if (e.Delta < 0)
            {
                // A target beyond the last scrollable position (extent minus viewport) snaps to
                // the bottom instead.
                if (scv.VerticalOffset - e.Delta <= scv.ExtentHeight - scv.ViewportHeight)
                {
                    scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
                }
                else
                {
                    scv.ScrollToBottom();
                }
            }
            else
            {
                if (scv.VerticalOffset + e.Delta > 0)
                {
                    scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
                }
                else
                {
                    scv.ScrollToTop();
                }
            }
            // Marking the event handled suppresses the default wheel scrolling, so the offset
            // moves once and no outer scroll viewer scrolls as well.
            e.Handled = true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
