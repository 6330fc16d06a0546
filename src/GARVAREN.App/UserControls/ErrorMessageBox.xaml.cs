using System.Windows.Controls;

namespace GARVAREN.App.UserControls
{
    /// <summary>
    /// Interaction logic for ErrorMessageBox.xaml
    /// </summary>
    public partial class ErrorMessageBox : UserControl
    {
        public ErrorMessageBox()
        {
            InitializeComponent();
        }
    }
}
