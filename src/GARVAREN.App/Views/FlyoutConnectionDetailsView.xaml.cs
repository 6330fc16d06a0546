/*
 * Code-behind for the connection details flyout; the constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for FlyoutConnectionDetailsView.xaml
    /// </summary>
    public partial class FlyoutConnectionDetailsView : UserControl
    {
        public FlyoutConnectionDetailsView()
        {
            InitializeComponent();
        }
    }
}
