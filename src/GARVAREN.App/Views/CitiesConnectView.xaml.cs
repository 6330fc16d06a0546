using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    public partial class CitiesConnectView : UserControl
    {
        #region Constructors

        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public CitiesConnectView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
