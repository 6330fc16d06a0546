using System.Windows;
using System.Windows.Controls;
using GARVAREN.App.ViewModels;
using MahApps.Metro.Controls;
using Caliburn.Micro;
using GARVAREN.Core;
using GARVAREN.Entity.Models;
using Microsoft.Toolkit.Uwp.Notifications;
using GARVAREN.Container;

namespace GARVAREN.App.Views
{
    public partial class QuickConnectView : UserControl
    {
        public QuickConnectView()
        {
        }
    }
}
