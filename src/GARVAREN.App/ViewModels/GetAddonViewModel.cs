/*
 * Dialog screen that closes itself as soon as its view loads if a shared flag reports the embedded
 * web view as corrupted. Otherwise it stays open until Cancel closes it.
 */
using Caliburn.Micro;
using System.Windows;
using GARVAREN.App.Helper;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class GetAddonViewModel : Screen
    {
        /// <summary>
        /// Only stored and announced to the view here. No logic in this class reads it.
        /// </summary>
        private bool _enableCloseButton;

        public bool EnableCloseButton
        {
            get { return _enableCloseButton; }
            set { _enableCloseButton = value; NotifyOfPropertyChange(() => EnableCloseButton); }
        }

        public GetAddonViewModel() { }

        protected override async void OnViewLoaded(object view)
        {
            if (Common.IsWebViewCorrupted)
            {
                TryClose();
            }
        }

        #region Button Methods

        public void Cancel()
        {
            TryClose();
        }

        #endregion
    }
}
