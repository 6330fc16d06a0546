using MahApps.Metro.Controls;
using GARVAREN.App.Properties;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : MetroWindow
    {
        public ShellView()
        {
            // Loads the window defined in XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
