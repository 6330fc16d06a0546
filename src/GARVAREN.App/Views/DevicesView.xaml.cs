using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    public partial class DevicesView : UserControl
    {
        #region Constructors

        /// <summary>
        /// InitializeComponent builds the XAML tree; touch no named element before it.
        /// </summary>
        public DevicesView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
