using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    public partial class AuthenticationCodeView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML tree; touch no named element before it.
        /// </summary>
        public AuthenticationCodeView()
        {
            this.InitializeComponent();
        }
    }
}
