/*
 * Shows a help web page in a WebView2 control with a loading indicator in front of it. Setup
 * starts from the constructor: it creates a browser environment whose data folder sits under local
 * application data, navigates to the support view model's address or a fixed fallback, and turns
 * off several browser features. A script runs as each page's DOM loads and another when navigation
 * completes, at which point the loader gives way to the web view.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using GARVAREN.Entity.Models;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.Interface;
using GARVAREN.App.UserControls;
using System.Threading.Tasks;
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
using Microsoft.Web.WebView2.Core;

using Orientation = System.Windows.Controls.Orientation;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using GARVAREN.Core;
using static GARVAREN.App.Models.Global;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for VIPVPNFAQHelp.xaml
    /// </summary>
    public partial class VIPVPNFAQHelp : UserControl
    {
        public VIPVPNFAQHelp()
        {
            InitializeComponent();
            // The method is async void, so the constructor returns once it reaches its first
            // await; the rest of the setup runs later on the UI thread, and its errors are caught
            // inside it.
            InitializeWebView2ControlProperties();



        }
        private async void InitializeWebView2ControlProperties()
        {

            try
            {
                // hooked before the initialization, which raises the event only while it runs
                WebView2Control.CoreWebView2InitializationCompleted += (sender, args) =>
                {

                    // IsSuccess is false when the browser failed to start, and in that case no
                    // page handler is attached.
                    if (args.IsSuccess && WebView2Control.CoreWebView2 != null)
                    {
                        // DOMContentLoaded fires for every document loaded, so the scroll bar
                        // style is added on each page, not just the first.
                        WebView2Control.CoreWebView2.DOMContentLoaded += (s, a) =>
                        {
                            //To Hide Scroll Bar and applied on all the pages.
                            WebView2Control.ExecuteScriptAsync($"document.querySelector('body').style.overflow='none';" + $"var style=document.createElement('style');" + $"style.type='text/css';" + $"style.innerHTML='::-webkit-scrollbar{{display:none}}';" + $"document.getElementsByTagName('body')[0].appendChild(style)");

                        };
                    }
                };
                // Any exception from creating the environment or the browser is rethrown here and
                // lands in the catch below, skipping every step after this line.
                await InitializeWebView2Async();
                //Set the Initial Visibility
                WebView2Control.Visibility = Visibility.Hidden;
                IsLoading.Visibility = Visibility.Visible;
                //Load the URL
                WebView2Control.Source = new Uri((DataContext as SupportViewModel)?.WebUri ?? "https://support.example/");
                //Configure the web view settings
                WebView2Control.CoreWebView2.Settings.IsScriptEnabled = false; // Java Script
                // These settings go on the CoreWebView2 created by the await above; had creation
                // failed, the code would not reach here, so CoreWebView2 is not null.
                WebView2Control.CoreWebView2.Settings.IsGeneralAutofillEnabled = false; // Auto Saved Data
                WebView2Control.CoreWebView2.Settings.IsPinchZoomEnabled = false; // Zoom
                WebView2Control.CoreWebView2.Settings.IsZoomControlEnabled = false; // Ctrl + and Ctrl -
                WebView2Control.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false; // Auto Password Save
                WebView2Control.CoreWebView2.Settings.IsSwipeNavigationEnabled = false; // 2 Finger swipe
                //Disable select browser keyboard accelerators and context menus.
                WebView2Control.CoreWebView2.Settings.AreDevToolsEnabled = false; //F12
                WebView2Control.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false; //Right Click
                WebView2Control.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false; // Ctrl + tab key
                                                                                                //Set Code or Actions after Navigation Completed
                WebView2Control.NavigationCompleted += WebView2Control_NavigationCompleted;
            }
            catch
            {
                // the browser could not start: no page comes, so the loader goes
                IsLoading.Visibility = Visibility.Hidden;
            }


        }
        /// <summary>
        /// Runs after every navigation, failed or not; only a successful one gets the script, but
        /// the view is shown and the loader hidden either way, so a failed load still replaces the
        /// loader.
        /// </summary>
        private void WebView2Control_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess && WebView2Control.CoreWebView2 != null)
            {
                //To scroll Bar Visible only for support Page.
                WebView2Control.ExecuteScriptAsync($"document.querySelector('body').style.overflow='scroll';" + $"var style=document.createElement('style');" + $"style.type='text/css';" + $"style.innerHTML='::-webkit-scrollbar{{display:none}}';" + $"document.getElementsByTagName('body')[0].appendChild(style)");
            }
            WebView2Control.Visibility = Visibility.Visible;
            IsLoading.Visibility = Visibility.Hidden;
        }
        private async Task InitializeWebView2Async()
        {

            try
            {

                // The user data folder, which WebView2 uses for cookies, cache and other profile
                // data, is a subfolder named by App.OrganizationName under the local application
                // data folder.
                string outputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.OrganizationName);
                // A failure to create the folder is swallowed here; environment creation then
                // still receives the same path.
                try
                {
                    if (!Directory.Exists(outputFolder))
                    {
                        Directory.CreateDirectory(outputFolder);
                    }

                }
                catch { }
                // A null first argument makes WebView2 use the installed runtime rather than a
                // browser folder shipped with the app.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, outputFolder);//Destination Path Assigned Here
                // Completing this raises CoreWebView2InitializationCompleted, which is why that
                // handler is attached before this method is called.
                await WebView2Control.EnsureCoreWebView2Async(environment);

            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace and hands the error to the caller's
                // catch, which hides the loader.
                throw;
            }
        }
    }
}
