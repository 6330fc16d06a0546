using System.Windows.Controls;
using GARVAREN.App.ViewModels;

namespace GARVAREN.App.Views
{
    public partial class PasswordManagerAddOnView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML tree; touch no named element before it.
        /// </summary>
        public PasswordManagerAddOnView()
        {
            this.InitializeComponent();
        }
    }
}
