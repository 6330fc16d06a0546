using Caliburn.Micro;
using System;
using System.Runtime.CompilerServices;
using GARVAREN.App.Models;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Lets the user log in with an authorization code.
    /// </summary>
    public class AuthenticationCodeViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationCodeViewModel" /> class.
        /// </summary>
        /// <param name="events">The events.</param>
        public AuthenticationCodeViewModel(IEventAggregator events)
        {
            _events = events;

        }



        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        private bool _isError;

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }





        private string _AutherizationCode;

        public string AutherizationCode
        {
            get { return _AutherizationCode; }
            set
            {
                _AutherizationCode = value;
                NotifyOfPropertyChange(() => AutherizationCode);
                NotifyOfPropertyChange(() => CanAuthLogin);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Authenticate Login.
        /// </summary>
        public void AuthLogin()
        {
            if (!string.IsNullOrWhiteSpace(AutherizationCode))
            {
                IsLoading = true;
                _events.PublishOnUIThread(new OnLoginWithGrantCodeRequest() { GrantCode = this.AutherizationCode.Trim() });
                IsLoading = false;
            }
        }

        /// <summary>
        /// to active login screen on cancel
        /// </summary>
        public async void ActivateLoginScreenOnCancel()
        {
            await _events.PublishOnUIThreadAsync(new OnViewActivateLoginScreenOnCancelRequest());
        }


        /// <summary>
        /// Gets a value indicating whether this <see cref="AuthenticationCodeViewModel" /> can login to Application.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can login; otherwise, <c>false</c>.
        /// </value>
        public bool CanAuthLogin
        {
            get
            {
                return !string.IsNullOrEmpty(AutherizationCode)
                    &&  !string.IsNullOrWhiteSpace(AutherizationCode);
            }
        }

    }
}
