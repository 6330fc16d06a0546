using System.Windows;
using System.Windows.Controls;
using GARVAREN.App.ViewModels;
using MahApps.Metro.Controls;
using Caliburn.Micro;
using GARVAREN.Core;
using GARVAREN.Entity.Models;

namespace GARVAREN.App.Views
{
    public partial class QuickConnectView : UserControl
    {
        public QuickConnectView()
        {
            // Named XAML elements exist only after InitializeComponent has run.
            InitializeComponent();
        }
    }
}
