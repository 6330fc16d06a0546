/*
 * Code-behind for the split tunneling settings user control; its constructor only loads the XAML,
 * where the control's content is declared.
 */
using Newtonsoft.Json;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using GARVAREN.App.Interface;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Entity.Models;
using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;

using DrawingImage = System.Windows.Media.DrawingImage;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Windows.Point;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for GARVARENSplitTunnelingSettings.xaml
    /// </summary>
    public partial class GARVARENSplitTunnelingSettings : UserControl
    {
        public GARVARENSplitTunnelingSettings()
        {
            // Creates the elements declared in the XAML and hooks up any handlers named there, so
            // the control is empty until this runs.
            InitializeComponent();
        }
    }
}
