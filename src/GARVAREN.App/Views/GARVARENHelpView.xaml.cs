/*
 * Code-behind for the help view user control, whose constructor does nothing beyond loading the
 * paired XAML markup.
 */
using System.Web;
using System.Windows;
using System.Windows.Controls;
using GARVAREN.Entity.Models;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.Interface;
using GARVAREN.App.UserControls;
using System.Management;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.App.ViewModels;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using Brushes = System.Windows.Media.Brushes;
using DrawingImage = System.Windows.Media.DrawingImage;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using CheckBox = System.Windows.Controls.CheckBox;
using Point = System.Windows.Point;

using Orientation = System.Windows.Controls.Orientation;

using UserControl = System.Windows.Controls.UserControl;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for GARVARENHelpView.xaml
    /// </summary>
    public partial class GARVARENHelpView : UserControl
    {
        public GARVARENHelpView()
        {
            // Builds the elements declared in the XAML; any code added to this constructor that
            // touches named elements must come after this call.
            InitializeComponent();
        }
    }
}
