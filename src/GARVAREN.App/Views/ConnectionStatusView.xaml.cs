using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    public partial class ConnectionStatusView : UserControl
    {
        #region Constructors

        /// <summary>
        /// InitializeComponent builds the XAML tree; touch no named element before it.
        /// </summary>
        public ConnectionStatusView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
