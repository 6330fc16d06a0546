/*
 * Menu screen that shows localized HTML about the password-manager add-on. The constructor sets
 * the menu key, looks up the matching drawing image in application resources and sets the menu
 * text. Each activation reloads the content from the caching service, using a file name built for
 * the current language, and Cancel closes the screen.
 */
using Caliburn.Micro;
using GARVAREN.App.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class PasswordManagerAddOnViewModel : ConnectionStatus
    {
        private string _HtmlContent;

        public string HtmlContent
        {
            get { return _HtmlContent; }
            set { _HtmlContent = value; NotifyOfPropertyChange(() => HtmlContent); }
        }

        private IEventAggregator _events;
        public ICachingService CachingService { get; }

        public PasswordManagerAddOnViewModel(ICachingService cachingService, IEventAggregator eventAggregator)
        {
            CachingService = cachingService;
            _events = eventAggregator;
            DisplayName = "ic_password_manager";
            // The 'as' cast leaves DisplayImage null if the resource is missing or is not a
            // DrawingImage.
            DisplayImage = System.Windows.Application.Current.Resources[DisplayName] as System.Windows.Media.DrawingImage;
            DisplayItemName = Properties.Resources.PasswordManagerMenuText;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            string fileName = Common.CachedFiles.GetLocalizedFilename("password-manager-addon-details", Common.AppLanguageLocale);
            HtmlContent = CachingService.GetContent(fileName);
        }

        #region Button Methods

        public void Cancel()
        {
            TryClose();
        }
        #endregion
    }
}
