/*
 * Code-behind that only loads the control's XAML-defined content; all behaviour lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for SplitAppsListView.xaml
    /// </summary>
    public partial class SplitAppsListView : UserControl
    {
        public SplitAppsListView()
        {
            InitializeComponent();
        }
    }
}
