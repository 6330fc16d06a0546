/*
 * Opens and closes the pane of the Menu hamburger control in response to its buttons, item clicks
 * and pointer movement. Item clicks and the pointer leaving always close the pane, while the
 * pointer entering can open it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        private void HamburgerCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Menu.IsPaneOpen = false;
        }

        private void HamburgerOpenButtonClick(object sender, RoutedEventArgs e)
        {
            this.Menu.IsPaneOpen = true;
        }
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void Menu_ItemClick(object sender, MahApps.Metro.Controls.ItemClickEventArgs args)
        {
            this.Menu.IsPaneOpen = false;

        }
        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this);

            // The position is relative to this view, so the pane opens only when the pointer
            // enters within 47 units of its left edge and item 3 is not selected; entering
            // anywhere else closes it.
            if (position.X <= 47 && Menu.SelectedIndex != 3)
            {
                this.Menu.IsPaneOpen = true;
            }
            else
            {
                this.Menu.IsPaneOpen = false;
            }
        }

        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Menu.IsPaneOpen = false;
        }
    }
}
