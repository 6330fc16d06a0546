/*
 * Code-behind that only loads the control's XAML-defined content, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for SpecificLocationView.xaml
    /// </summary>
    public partial class SpecificLocationView : UserControl
    {
        public SpecificLocationView()
        {
            InitializeComponent();
        }
    }
}
