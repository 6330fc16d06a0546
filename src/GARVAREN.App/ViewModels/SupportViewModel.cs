/*
 * Drives the support screen: activation publishes a non-error message, resets the top radio option
 * and, unless a previous FAQ load succeeded, shows the FAQ loading panel and points WebUri at a
 * generated FAQ address. Setting IsSuccessful switches the loading and failure flags, whose
 * setters re-raise the browser, ring, heading, description and image properties derived from them.
 * Typed text reaches Comment through OnTextChanged. SubmitQuery sends Comment to the dialer
 * service as a ticket, and IsLoading keeps editing and submitting disabled until the reply or
 * exception arrives.
 */
using System;
using Caliburn.Micro;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using GARVAREN.App.Models;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Services;
using GARVAREN.App.UserControls;
using GARVAREN.Service.Helper;


namespace GARVAREN.App.ViewModels
{
    public class SupportViewModel : ConnectionStatus
    {
        #region Fields

        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private bool _IsFirstItemSelected = true; // Default value for the top radio button
        private bool _isShowLoadingFAQ;
        private bool _isShowLoadingFailureFAQ;
        private string _webUri;
        private bool _isSuccessful;
        private bool _isLoading;
        private string _comment = string.Empty;
        private bool _IsSupportViewVisible;
        private bool _isShowTicketDetails;
        private string _ticketNumber;
        private string _errorMessage;
        private bool _IsSupportTicketSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the menu entry's key, icon, label and automation id. The icon is looked up in the
        /// application resources under the DisplayName key, and the as-cast gives null if that
        /// resource is not a DrawingImage.
        /// </summary>
        public SupportViewModel(IEventAggregator events, IDialerToServerService dialerToServerService)
        {
            DisplayName = "ic_menu_support";
            DisplayImage = System.Windows.Application.Current.Resources[DisplayName] as DrawingImage;
            DisplayItemName = Properties.Resources.SupportMenuText;
            _events = events;
            AutomationId = "ic_support_menu";
            _dialerToServerService = dialerToServerService;
            // Comment starts empty, so the first CanSubmit evaluation returns false and the submit
            // control starts disabled.
            this.NotifyOfPropertyChange(() => this.CanSubmit);
        }

        #endregion

        #region Events

        protected override async void OnActivate()
        {
            AtomModel.ActiveTab = TabScreen.Support;

            // Awaited, so the error-clear message is published on the UI thread before the radio
            // selection and FAQ state are reset.
            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });

            this.IsFirstItemSelected = true;
            // Once a load has succeeded, reactivating the tab keeps the current page instead of
            // showing the loader and reassigning the address.
            if (!this.IsSuccessful)
            {
                this.IsShowLoadingFAQ = true;
                this.IsShowLoadingFailureFAQ = false;

                // The setter notifies on every assignment, so bindings receive an empty address
                // first and then the generated one, even when the generated URL matches the
                // previous value.
                WebUri = string.Empty;
                WebUri = Common.GenerateFaqUrlAndAddParams("https://support.provider.example/");
            }
        }
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        #endregion

        #region Properties

        public bool IsFirstItemSelected
        {
            get { return _IsFirstItemSelected; }
            set
            {
                _IsFirstItemSelected = value;
                NotifyOfPropertyChange(() => this.IsFirstItemSelected); // Notify property changed
            }
        }
        /// <summary>
        /// IsShowBrowserFAQ is the negation of this flag, so it is notified together with it.
        /// </summary>
        public bool IsShowLoadingFAQ
        {
            get { return _isShowLoadingFAQ; }
            set
            {
                _isShowLoadingFAQ = value;
                NotifyOfPropertyChange(() => IsShowLoadingFAQ);
                NotifyOfPropertyChange(() => IsShowBrowserFAQ);
            }
        }
        /// <summary>
        /// The ring, heading, description and image properties are all computed from this flag, so
        /// each one is re-raised when it changes.
        /// </summary>
        public bool IsShowLoadingFailureFAQ
        {
            get { return _isShowLoadingFailureFAQ; }
            set
            {
                _isShowLoadingFailureFAQ = value;
                NotifyOfPropertyChange(() => IsShowLoadingFailureFAQ);
                NotifyOfPropertyChange(()=> IsShowRingFAQ);
                NotifyOfPropertyChange(()=> this.HeadingFAQs);
                NotifyOfPropertyChange(()=> this.DescriptionFAQs);
                NotifyOfPropertyChange(()=> this.ImageFAQs);

            }
        }
        public bool IsShowRingFAQ
        {
            get { return !IsShowLoadingFailureFAQ; }
        }

        public bool IsShowBrowserFAQ
        {
            get { return !IsShowLoadingFAQ; }
        }

        public string HeadingFAQs { get { return IsShowLoadingFailureFAQ ? Properties.Resources.LoadingFAQsFailure:Properties.Resources.LoadingFAQs; } }

        public string DescriptionFAQs { get { return IsShowLoadingFailureFAQ ? Properties.Resources.LoadingFAQsDescriptionFailure:Properties.Resources.LoadingFAQsDescription; } }

        /// <summary>
        /// Pack URIs to images bundled with the application: the failure background when loading
        /// failed, otherwise the loading background.
        /// </summary>
        public string ImageFAQs { get { return IsShowLoadingFailureFAQ ? "pack://application:,,,/assets/faq-background-failure.png": "pack://application:,,,/assets/faq-background-loading.png"; } }

        public string WebUri
        {
            get => _webUri;
            set
            {
                _webUri = value;
                NotifyOfPropertyChange(() => WebUri);
            }
        }
        /// <summary>
        /// True hides both the loader and the failure state, so the browser is shown. False sets
        /// both flags, so the loader panel stays up in its failure form: IsShowBrowserFAQ and
        /// IsShowRingFAQ become false, and HeadingFAQs returns LoadingFAQsFailure.
        /// </summary>
        public bool IsSuccessful
        {
            get { return _isSuccessful; }
            set
            {
                _isSuccessful = value;
                NotifyOfPropertyChange(() => IsSuccessful);
                if (value)
                {
                    IsShowLoadingFAQ = false;
                    IsShowLoadingFailureFAQ = false;
                }
                else
                {
                    IsShowLoadingFAQ = true;
                    IsShowLoadingFailureFAQ = true;
                }
            }
        }
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                NotifyOfPropertyChange(() => Comment);
                NotifyOfPropertyChange(() => CanSubmit);
            }
        }
        /// <summary>
        /// The getter has a side effect: when it returns true it hides any earlier ticket details.
        /// A comment of "   " trims to empty and returns false; "help" with IsLoading false returns
        /// true and sets IsShowTicketDetails to false.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                if (!string.IsNullOrEmpty(Comment?.Trim()) && !IsLoading)
                {
                    IsShowTicketDetails = false;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// CanEdit and CanSubmit both read this flag, so they are re-raised with it.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => CanEdit);
                NotifyOfPropertyChange(() => CanSubmit);
            }
        }
        public bool IsSupportViewVisible
        {
            get { return _IsSupportViewVisible; }
            set
            {
                _IsSupportViewVisible = value;
                NotifyOfPropertyChange(() => IsSupportViewVisible);
            }
        }
        public void GoToSupport()
        {
            IsSupportViewVisible = true;
            NotifyOfPropertyChange(nameof(IsSupportViewVisible));
        }
        public bool CanEdit
        {
            get { return !IsLoading; }
        }
        public bool IsShowTicketDetails
        {
            get { return _isShowTicketDetails; }
            set
            {
                _isShowTicketDetails = value;
                NotifyOfPropertyChange(() => IsShowTicketDetails);
               
            }
        }
        public string TicketNumber
        {
            get { return _ticketNumber; }
            set
            {
                _ticketNumber = value;
                NotifyOfPropertyChange(() => TicketNumber);
            }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
      
        /// <summary>
        /// Text typed while a request is pending is dropped, so the comment being sent cannot
        /// change. CanSubmit is re-raised in every case.
        /// </summary>
        public void OnTextChanged(string updatedText)
        {

            if (CanEdit)
            {
                Comment = updatedText;
            }
            NotifyOfPropertyChange(nameof(CanSubmit));
        }      
        public void OnSupportTicketChangedClick()
        {
            IsSupportTicketSelected = !IsSupportTicketSelected;
            NotifyOfPropertyChange(() => IsSupportTicketSelected);
            
        }
        public bool IsSupportTicketSelected
        {
            get { return _IsSupportTicketSelected; }
            set
            {
                _IsSupportTicketSelected = value;
                NotifyOfPropertyChange(() => IsSupportTicketSelected);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each of these three actions opens a fixed address through RedirectToBrowser.
        /// </summary>
        public void OpenFaq()
        {
            RedirectToBrowser("https://support.provider.example/setup_guide/how-to-install-use-the-client-on-windows-step-by-step-guide/");
        }
        public void OpenSupportCenter()
        {
            RedirectToBrowser("https://support.provider.example/");
        }
        public void OpenLiveChat()
        {
            RedirectToBrowser("https://www.provider.example/");
        }
        public async void SubmitQuery()
        {
            try
            {
                // The guard is checked again because the method can be called directly. It returns
                // when the comment is blank or a request is already pending.
                if (!CanSubmit)
                    return;
                //show Loader
                ErrorMessage = "";
                // Disables editing and submitting for the duration of the awaited service call.
                IsLoading = true;
                #region Create Zendesk Ticket
                TicketReply ticketResult = await _dialerToServerService.CreateTicketInZendesk(Comment);
                // A reply counts as success only if it is non-null, its header code is 200 and its
                // body status equals "success" in any letter case. A null header or body throws,
                // and the catch shows the same generic message.
                if (ticketResult != null && ticketResult.header.response_code == 200 && ticketResult.body.status.ToLower() == "success")
                {
                    
                    TicketNumber = ticketResult.body.ticket_id;
                    // Order matters: details are shown before Comment is cleared. Clearing Comment
                    // re-raises CanSubmit, which returns false for an empty comment and so does
                    // not hide the details again. IsLoading = false then re-raises it with the
                    // same result.
                    IsShowTicketDetails = true;
                    Comment = string.Empty;
                    IsLoading = false;
                    // Display success message
                    UserControls.MessageBoxExtended.Show(string.Format(Properties.Resources.SupportTicketCreated, TicketNumber), Properties.Resources.SupportTicketHeading, MessageBoxButton.OK, "", false, Properties.Resources.OK, "", true);
                }
                else
                {
                    IsLoading = false;
                    ErrorMessage = "GARVAREN is unable to process your request at the moment. Please try again in a moment!";

                }
                #endregion
            }
            catch (Exception)
            {
                // Any failure in the call or in reading the reply ends loading and shows the
                // generic message, so the user can retry.
                IsLoading = false;
                ErrorMessage = "GARVAREN is unable to process your request at the moment. Please try again in a moment!";

                IsLoading = false;
            }
        }
        public void BackButton()
        {
            IsSupportViewVisible = false;
        }

        /// <summary>
        /// Hands the URL to Process.Start. Any exception is swallowed, so a failed launch leaves
        /// the screen unchanged with no message.
        /// </summary>
        private void RedirectToBrowser(string url)
        {
            try
            {
                // Open the default web browser with the specified URL
                System.Diagnostics.Process.Start(url);
            }
            catch
            {

            }

        }
        #endregion
    }
}
