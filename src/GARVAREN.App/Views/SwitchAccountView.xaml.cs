using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for SwitchAccountView.xaml
    /// </summary>
    public partial class SwitchAccountView : UserControl
    {
        public SwitchAccountView()
        {
            InitializeComponent();
        }
    }
}
