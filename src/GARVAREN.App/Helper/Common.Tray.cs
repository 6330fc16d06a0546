using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GARVAREN.App.Properties;
using GARVAREN.Entity.Models;
using WpfApplication = System.Windows.Application;
using WpfWindowState = System.Windows.WindowState;

namespace GARVAREN.Service.Helper
{
    /// <summary>
    /// The app's icon in the notification area and its menu: Connect or Disconnect, then the recent locations.
    /// </summary>
    public static partial class Common
    {
        /// <summary>
        /// Created by the NotifyIcon getter on first use, which also makes it visible.
        /// </summary>
        private static NotifyIcon _notifyIcon;
        /// <summary>
        /// The recent-location items now in the menu, kept so they can be removed without touching
        /// the Connect item.
        /// </summary>
        private static readonly List<MenuItem> RecentItems = new List<MenuItem>();

        /// <summary>
        /// Raised by the menu's Connect / Disconnect item.
        /// </summary>
        public static EventHandler eventHandler;

        /// <summary>
        /// Raised by the first, second and third recent location of the menu; the sender is the MenuItem, named after the location.
        /// </summary>
        public static EventHandler recentEventHandler1;

        public static EventHandler recentEventHandler2;

        public static EventHandler recentEventHandler3;

        public static bool RecentEventHandlersAdded { get; set; }

        /// <summary>
        /// The tray icon, made on first use; a double click brings the window back.
        /// </summary>
        public static NotifyIcon NotifyIcon
        {
            get
            {
                if (_notifyIcon == null)
                {
                    // Visible at creation, so the first read of NotifyIcon puts the icon in the
                    // notification area.
                    _notifyIcon = new NotifyIcon { Icon = LoadIcon("/GARVAREN.Common;component/assets/app_icon_disconnected.ico"), Text = Resources.AppTitle, ContextMenu = new ContextMenu(), Visible = true };
                    _notifyIcon.DoubleClick += (sender, e) => ShowMainWindow();
                }
                return _notifyIcon;
            }
        }

        /// <summary>
        /// Shows the icon at <paramref name="iconPath"/> (a pack path such as /GARVAREN.Common;component/assets/app_icon_connected.ico)
        /// with the tooltip <paramref name="text"/>.
        /// </summary>
        public static void TrayNameIcon(string iconPath, string text) => OnTray(() =>
        {
            // LoadIcon makes a new Icon on each call, so the replaced one is disposed after the
            // swap.
            var shown = NotifyIcon.Icon;
            NotifyIcon.Icon = LoadIcon(iconPath);
            shown?.Dispose();
            NotifyIcon.Text = text;
        });

        /// <summary>
        /// A balloon from the tray icon.
        /// </summary>
        public static void Notification(string title, string text) => OnTray(() => NotifyIcon.ShowBalloonTip(3000, title, text, ToolTipIcon.Info));

        /// <summary>
        /// Puts the Connect or Disconnect item (<paramref name="text"/>) at the top of the menu, once; it raises eventHandler.
        /// </summary>
        public static void AddConnectMenuItem(string text) => OnTray(() =>
        {
            var items = NotifyIcon.ContextMenu.MenuItems;
            // Matched by exact text. The same text is never added twice, but an item with other
            // text stays, so changing the label needs RemoveMenuItem.
            if (!items.Cast<MenuItem>().Any(x => x.Text == text))
            {
                // Index 0 keeps the item above the recents.
                items.Add(0, new MenuItem(text, (sender, e) => eventHandler?.Invoke(sender, e)));
            }
        });

        public static void RemoveMenuItem(string text) => OnTray(() =>
        {
            // ToList copies the matches first, since items are removed from the collection being
            // searched.
            foreach (var item in NotifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Where(x => x.Text == text).ToList())
            {
                NotifyIcon.ContextMenu.MenuItems.Remove(item);
            }
        });

        /// <summary>
        /// Lists the recent locations (newest first, at most three) under the Connect item; <paramref name="replaceShown"/> false
        /// keeps recents that are already shown.
        /// </summary>
        public static void AddRecentMenuItem(bool replaceShown) => OnTray(() =>
        {
            // With false, recents already shown are kept; with none shown, the list is built
            // anyway.
            if (RecentItems.Count > 0 && !replaceShown)
            {
                return;
            }
            RemoveRecentItems();
            // Handlers are read at click time, so handlers assigned after the menu is built still
            // run; a null handler does nothing.
            var handlers = new Func<EventHandler>[] { () => recentEventHandler1, () => recentEventHandler2, () => recentEventHandler3 };
            // At most one item per handler, which is three.
            var recents = (AtomModel.LocationsRecent ?? new List<LocationModel>()).OrderByDescending(x => x.DateCreated).Take(handlers.Length).ToList();
            for (var i = 0; i < recents.Count; i++)
            {
                // Copied per item so each click raises the handler for its own position.
                var handler = handlers[i];
                var item = new MenuItem(recents[i].Name, (sender, e) => handler()?.Invoke(sender, e)) { Name = recents[i].Name };
                RecentItems.Add(item);
                NotifyIcon.ContextMenu.MenuItems.Add(item);
            }
        });

        public static void RemoveRecentsFromTrayOnLogout() => OnTray(RemoveRecentItems);

        /// <summary>
        /// Lets the menu's items be clicked again.
        /// </summary>
        public static void EnableTrayItems() => OnTray(() => SetTrayItemsEnabled(true));

        /// <summary>
        /// Greys out the menu's items while the app can't act on them (switching account, troubleshooting).
        /// </summary>
        public static void DisableTrayItems() => OnTray(() => SetTrayItemsEnabled(false));

        private static void SetTrayItemsEnabled(bool enabled)
        {
            // Covers every item, the Connect item and the recents alike.
            foreach (MenuItem item in NotifyIcon.ContextMenu.MenuItems)
            {
                item.Enabled = enabled;
            }
        }

        private static void RemoveRecentItems()
        {
            foreach (var item in RecentItems)
            {
                NotifyIcon.ContextMenu.MenuItems.Remove(item);
            }
            RecentItems.Clear();
        }

        private static Icon LoadIcon(string iconPath)
        {
            using (var stream = WpfApplication.GetResourceStream(new Uri("pack://application:,,," + iconPath)).Stream)
            {
                return new Icon(stream);
            }
        }

        private static void ShowMainWindow()
        {
            var window = WpfApplication.Current.MainWindow;
            // A minimised window is restored before it is activated.
            if (window.WindowState == WpfWindowState.Minimized)
            {
                window.WindowState = WpfWindowState.Normal;
            }
            window.Activate();
        }

        /// <summary>
        /// Runs the tray change on the UI thread, which owns the icon.
        /// </summary>
        private static void OnTray(System.Action change)
        {
            var dispatcher = WpfApplication.Current.Dispatcher;
            // On the UI thread the change runs at once; from any other thread it is queued, and
            // the caller returns before it runs.
            if (dispatcher.CheckAccess())
            {
                change();
            }
            else
            {
                dispatcher.BeginInvoke(change);
            }
        }
    }
}
