/*
 * Contract for opening a URL, told whether sign-in asked.
 */
namespace GARVAREN.Core.Interfaces
{
    public interface IBrowserLauncher
    {
        void OpenURL(string url, bool isInvokedFromLogin);
    }
}
