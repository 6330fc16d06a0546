using System.Windows;
using System.Windows.Controls;


namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for SupportView.xaml
    /// </summary>
    public partial class SupportView : UserControl
    {
        public SupportView()
        {
            // Loads the XAML markup for this view; named elements are null until then.
            InitializeComponent();
        }
    }
}
