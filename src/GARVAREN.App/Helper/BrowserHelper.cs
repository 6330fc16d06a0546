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
    }
}
