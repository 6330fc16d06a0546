/*
 * Dialog that shows HTML describing the dedicated IP add-on. On every activation it builds a file
 * name localized for the current app language and loads that content from the caching service into
 * HtmlContent. The HtmlContent setter notifies the view, and Cancel closes the dialog.
 */
using Caliburn.Micro;
using GARVAREN.App.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class GetDedicatedAddOnViewModel : Screen
    {
        private string _HtmlContent;

        public string HtmlContent
        {
            get { return _HtmlContent; }
            set { _HtmlContent = value; NotifyOfPropertyChange(() => HtmlContent); }
        }

        private IEventAggregator _events;
        public ICachingService CachingService { get; }

        public GetDedicatedAddOnViewModel(ICachingService cachingService, IEventAggregator events)
        {
            CachingService = cachingService;
            _events = events;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            string fileName = Common.CachedFiles.GetLocalizedFilename("dedicated-ip-addon-details", Common.AppLanguageLocale);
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
