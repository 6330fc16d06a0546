using System.Threading.Tasks;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// Work for a subscribed user that runs behind the sign-in screen: brings the content files that the add-on
    /// offers and the device set-up show into the local cache, so that they open without the server.
    /// </summary>
    public class BackgroundWorker
    {
        private readonly ICachingService _cachingService;

        public BackgroundWorker(ICachingService cachingService)
        {
            _cachingService = cachingService;
        }

        public void Initialize()
        {
            var files = new[]
            {
                Common.CachedFiles.GetLocalizedFilename("dedicated-ip-addon-details", Common.AppLanguageLocale),
                Common.CachedFiles.GetLocalizedFilename("password-manager-addon-details", Common.AppLanguageLocale),
                "setup-other-devices"
            };
            Task.Run(() =>
            {
                foreach (var file in files)
                {
                    _cachingService.GetContent(file);
                }
            });
        }
    }
}
