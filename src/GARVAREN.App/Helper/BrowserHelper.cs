using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// Opens pages in the user's browser.
    /// </summary>
    public static class BrowserHelper
    {
        /// <summary>
        /// Opens <paramref name="url"/> through the app's IBrowserLauncher; <paramref name="action"/> names the button that asked, for the log.
        /// </summary>
        public static void OpenBrowser(string action, string url, bool isInvokedFromLogin = false)
        {
            IoC.Get<ILogger>().Info($"Opening the browser ({action}): {url}");
            IoC.Get<IBrowserLauncher>().OpenURL(url, isInvokedFromLogin);
        }

        /// <summary>
        /// An HTML page (a content file) shown in a WebBrowser as a page, not as markup.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserHelper),
            new PropertyMetadata(null, (d, e) =>
            {
                if (d is WebBrowser browser && !string.IsNullOrEmpty(e.NewValue as string))
                {
                    browser.NavigateToString((string)e.NewValue);
                }
            }));

        public static string GetHtml(DependencyObject element) => (string)element.GetValue(HtmlProperty);

        public static void SetHtml(DependencyObject element, string value) => element.SetValue(HtmlProperty, value);
    }
}
