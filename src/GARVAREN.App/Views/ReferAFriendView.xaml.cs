using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for ReferAFriendView.xaml
    /// </summary>
    public partial class ReferAFriendView : UserControl
    {
        public ReferAFriendView()
        {
            InitializeComponent();
        }
    }
}
