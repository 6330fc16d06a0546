/*
 * Code-behind for the support ticket user control: the partial class combines with its XAML
 * markup, and the only code here is a constructor that loads that markup.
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
using GARVAREN.Core;
using static GARVAREN.App.Models.Global;
using System.Security.Policy;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for GARVARENSupportTicket.xaml
    /// </summary>
    public partial class GARVARENSupportTicket : UserControl
    {
        public GARVARENSupportTicket()
        {
            // InitializeComponent is generated from the XAML; it builds the element tree, sets the
            // fields for named elements and attaches event handlers declared in markup, so any
            // further setup belongs after it.
            InitializeComponent();
        }
    }
}
