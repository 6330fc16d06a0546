using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    public partial class GetDedicatedAddOnView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public GetDedicatedAddOnView()
        {
            this.InitializeComponent();
        }
    }
}
