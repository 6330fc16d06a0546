/*
 * Backs a bottom-docked, light-themed connection-details flyout. The constructor subscribes to the
 * injected event aggregator and keeps the window manager and the dedicated add-on view model for
 * later dialogs. It then calls an inherited helper to fill in default speed values. The ports item
 * opens a generated link in the browser. The IP-type item reacts according to the dedicated state
 * inherited from the base.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Entity.Enums;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class FlyoutConnectionDetailsViewModel : FlyoutBaseViewModel
    {
        private string downloadSpeed = String.Empty;
        private string uploadSpeed = String.Empty;
        private IEventAggregator _eventAggregator;

        public FlyoutConnectionDetailsViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, GetDedicatedAddOnViewModel dedicatedAddOnViewModel)
        {
            _eventAggregator = eventAggregator;
            // The aggregator is kept in this class's own field. The base EventAggregator property
            // is not assigned here.
            _eventAggregator.Subscribe(this);;
            Header = "";
            Position = Position.Bottom;
            Theme = FlyoutTheme.Light;
            WindowManager = windowManager;
            DedicatedAddOnViewModel = dedicatedAddOnViewModel;
            SetDefaultValueOfDownloadAndUploadSpeed();
        }

        public IWindowManager WindowManager { get; }
        GetDedicatedAddOnViewModel DedicatedAddOnViewModel { get; set; }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }

        public void OnEnabledPortsClicked()
        {
            // The link is chosen from the inherited port-forwarding status and passed through
            // Common.GenerateLink before it is opened.
            string baseUrl = PortForwardingDetailsStatus == PortForwardingDetailsStatus.PortEnabled ? "https://www.google.com/" : "https://www.google.com/";
            BrowserHelper.OpenBrowser("", Common.GenerateLink(baseUrl), isInvokedFromLogin: true);
        }

        public void OnIPTypeClicked()
        {
            // Already on a dedicated IP, so there is nothing to show.
            if (IsDedicated)
                return;
            // The user is subscribed but not connected to a dedicated IP, so only an informational
            // message box appears.
            if (IsDedicatedSubscribed)
                MessageBoxExtended.Show(Resources.ConnectToDedicatedIPText, Resources.DedicatedIPHeading, System.Windows.MessageBoxButton.OK, isDarkTheme: false, primaryButtonTitle: Resources.OK, isInvokedFromLogin: true);
            else
            {
                // Otherwise the add-on offer opens as a borderless dialog, 550 by 565, kept off
                // the taskbar. Its minimum and maximum sizes are equal, so it cannot be resized.
                var windowSettings = new Dictionary<string, object>();
                windowSettings["WindowStyle"] = System.Windows.WindowStyle.None;
                windowSettings["Title"] = App.AppName;
                windowSettings["MaxWidth"] = 550;
                windowSettings["MaxHeight"] = 565;
                windowSettings["MinWidth"] = 550;
                windowSettings["MinHeight"] = 565;
                windowSettings["ShowInTaskbar"] = false;
                WindowManager.ShowDialog(DedicatedAddOnViewModel, settings: windowSettings);
            }
        }
    }
}
