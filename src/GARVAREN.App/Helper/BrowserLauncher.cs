using System.Diagnostics;
using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// Opens pages in the user's default browser.
    /// </summary>
    public class BrowserLauncher : IBrowserLauncher
    {
        public void OpenURL(string url, bool isInvokedFromLogin)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
