/*
 * Shows a modal update prompt over the main window and, on acceptance, starts the external updater
 * and shuts the application down. Show hands the URLs and live version to SetProperties, then
 * blocks in ShowDialog while Window_Loaded blurs, disables and centres over the main window. Each
 * button handler records the MessageBoxResult that Show returns, and the positive path builds the
 * updater's command line, quoting values through QuoteArgument.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Effects;
using GARVAREN.App.Properties;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Helper;
using AppApplication = System.Windows.Application;

namespace GARVAREN.App.Views
{
    /// <summary>
    /// Interaction logic for UpdateBox.xaml
    /// </summary>
    public partial class UpdateBox : Window
    {
        /// <summary>
        /// This stays OK unless a button handler changes it, so closing the box any other way
        /// reports OK.
        /// </summary>
        private MessageBoxResult MessageBoxExtendedResult = MessageBoxResult.OK ;
        private string ReleaseUrl = string.Empty;
        private string LiveVersion = string.Empty;
        private string SetupUrl = string.Empty;
        public UpdateBox()
        {
            this.InitializeComponent();
        }
        public static MessageBoxResult Show(bool displayRemindMe = true, string releaseNotesUrl = null,string liveVersion = null, string setupUrl = null)
        {
            var messgebox = new UpdateBox();
            messgebox.SetProperties(displayRemindMe, releaseNotesUrl, liveVersion, setupUrl);
            // This blocks until the box closes, and Window_Loaded runs during this call.
            messgebox.ShowDialog();
            // however the box was closed (Alt+F4 too), the main window is clear and usable again
            AppApplication.Current.MainWindow.Effect = new BlurEffect { Radius = 0 };
            AppApplication.Current.MainWindow.IsEnabled = true;

            return messgebox.MessageBoxExtendedResult;
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is Yes when the button shows the localized Yes text and OK otherwise.
            this.MessageBoxExtendedResult = PositiveButton.Content.ToString() == Properties.Resources.Yes ? MessageBoxResult.Yes : MessageBoxResult.OK;
            this.DialogResult = true;

            ProcessStartInfo proc = new ProcessStartInfo();

            // user_id falls back to -1 when no username is set, and app_forced is true only when
            // IsUpdateForced equals true, otherwise false.
            proc.Arguments = $"-app_version_string {Common.ProductFileVersion} -app_build_number " +
                $"{Common.ProductBuildVersion} -app_release_code {Common.ReleaseTypeCode} -os_version \"{Common.OSName}\" " +
                $"-user_id { QuoteArgument(string.IsNullOrEmpty(AtomModel.Username) ? "-1" : AtomModel.Username) } -live_version { QuoteArgument(this.LiveVersion) } " +
                $"-setup_url { QuoteArgument(this.SetupUrl) } -release_notes_url { QuoteArgument(this.ReleaseUrl) } " +
                $"-app_forced { (AtomModel.IsUpdateForced == true ? "true" : "false") } " +
                $"-app_auto_update { AtomModel.IsAutoUpdateEnabled }";

            proc.FileName = Common.AppUpdaterFullName;

            Process.Start(proc);
            Common.NotifyIcon.Dispose();
            AppApplication.Current.Shutdown();
            this.Close();
        }

        /// <summary>
        /// Windows argument parsing treats backslashes as escapes only before a quote, so only
        /// those runs are doubled. For example, null becomes "", a\"b becomes "a\\\"b", and C:\dir\
        /// becomes "C:\dir\\" so the trailing backslash cannot escape the closing quote.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private void NegativeButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is No when the label matches the localized No text and Cancel otherwise.
            this.MessageBoxExtendedResult = NegativeButton.Content.ToString() == Properties.Resources.No ? MessageBoxResult.No : MessageBoxResult.Cancel;
            this.DialogResult = false;

            BlurEffect blurEffect = new BlurEffect();
            blurEffect.Radius = 0;
            // Undoes the blur and disabling applied in Window_Loaded, as Show also does after the
            // dialog returns.
            AppApplication.Current.MainWindow.Effect = blurEffect;
            AppApplication.Current.MainWindow.IsEnabled = true;

            this.Close();
        }

        // Center this box over the main window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed, so a failure in placement or text replacement does not
            // stop the dialog from showing.
            try
            {
                var mWindow = AppApplication.Current.MainWindow;

                BlurEffect blurEffect = new BlurEffect();
                blurEffect.Radius = 5;
                mWindow.Effect = blurEffect;
                mWindow.IsEnabled = false;

                // A fixed size is assigned here so the centring arithmetic below has dimensions to
                // use.
                if (!mWindow.IsVisible)
                {
                    // When the app is booting - the app doesn't have resolution yet, so we assign it basically.

                    mWindow.Width = 610.4;
                    mWindow.Height = 515.2;
                }
                // For example, main Left 100, Width 610.4 and box ActualWidth 400 give Left = 100
                // + (610.4 - 400) / 2 = 205.2.
                this.Left = mWindow.Left + (mWindow.Width - this.ActualWidth) / 2;
                this.Top = mWindow.Top + (mWindow.Height - this.ActualHeight) / 2;
                // LiveVersion is empty when Show received no live version, which removes the
                // placeholder from the text.
                this.InstallText.Text = InstallText.Text.Replace("{app_version_live}", LiveVersion);
            }
            catch (Exception)
            { }
        }

        private void SetProperties(bool displayRemindMe = true, string releaseNotesUrl = null,string liveVersion = null, string setupUrl = null)
        {
            if (displayRemindMe)
            {
                this.NegativeButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.NegativeButton.Visibility = Visibility.Collapsed;
            }
            // Null or empty arguments leave the fields as string.Empty, which QuoteArgument later
            // turns into "".
            if (!string.IsNullOrEmpty(releaseNotesUrl))
            {
                this.ReleaseUrl = releaseNotesUrl;
            }
            if (!string.IsNullOrEmpty(liveVersion))
            {
                this.LiveVersion = liveVersion;
            }
            if (!string.IsNullOrEmpty(setupUrl))
            {
                this.SetupUrl = setupUrl;
            }
        }
    }
}
