/*
 * Backs the refer-a-friend menu screen. Activation remembers the previous tab name, marks this tab
 * active, flags the visit as user-initiated, hides the copied notice and publishes a cleared error
 * message. The email and copy actions both get the referral link from GetLink. GetLink prefers a
 * locally available link and otherwise asks the server, storing any non-empty answer on the
 * profile. After a copy, a short timer hides the notice. Two helpers build analytics property
 * dictionaries: one fixed, the other derived from the remembered tab and the initiation flag.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using GARVAREN.App.Models;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using Application = System.Windows.Application;
using CommonHelper = GARVAREN.Service.Helper.Common;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class ReferAFriendViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private string _lastActiveTab;
        /// <summary>
        /// Holds the most recent copy's timer. Older timers stay alive until they fire and dispose
        /// themselves.
        /// </summary>
        private Timer LinkCopiedNotifTimer;

        #region Properties

        private bool _ShowLinkCopied;

        public bool ShowLinkCopied
        {
            get { return _ShowLinkCopied; }
            set { _ShowLinkCopied = value; NotifyOfPropertyChange(() => ShowLinkCopied); }
        }

        #endregion
        public ReferAFriendViewModel( IEventAggregator events, IDialerToServerService dialerToServerService) :base()
        {
            DisplayName = "ic_menu_gift";
            DisplayImage = Application.Current.Resources[DisplayName] as System.Windows.Media.DrawingImage;
            DisplayItemName = Properties.Resources.ReferAFriendMenuText;
            _events = events;
            _dialerToServerService = dialerToServerService;
        }

        protected async override void OnActivate()
        {
            // Captured before ActiveTab is overwritten, so the analytics helper can report which
            // screen the user came from.
            _lastActiveTab = AtomModel.ActiveTab.ToString();
            AtomModel.ActiveTab = TabScreen.ReferAFriend;
            // Set to true on every activation. The analytics helper reads it to choose between
            // menu-button and popup wording.
            Common.IsInitiatedByUser = true;
            ShowLinkCopied = false;
            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
        }

        #region Button Methods

        public async void SendEmail()
        {
            try
            {
                string mailSubject = Properties.Resources.ReferAFriendEmailSubject;
                // %0D%0A is a URL-encoded carriage return and line feed, which puts the link on
                // its own line in the mailto body.
                string mailContent = string.Format("{0}%0D%0A{1}", Properties.Resources.ReferAFriendEmailContent, await GetLink());

                // Opens the default mail client through the shell with no recipient. Any failure
                // is caught and ignored.
                Process.Start("mailto:?subject=" + mailSubject + " &body=" + mailContent);
            }
            catch (Exception ex)
            {
                
            }
        }

        public async void CopyLinkButton()
        {
            try
            {
                // If GetLink returns null, SetText throws. The catch then skips both the notice
                // and the timer.
                Clipboard.SetText(await GetLink());
                ShowLinkCopied = true;
                // Each copy creates a new timer. A timer still pending from an earlier copy keeps
                // running and disposes itself when it fires.
                InitializeLinkCopiedNotifTimer();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public async void LearnMore()
        {
            try
            {
                Helper.BrowserHelper.OpenBrowser("", "https://www.google.com/", isInvokedFromLogin: true);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        private async Task<string> GetLink()
        {
            try
            {
                string ReferralLink = Common.GetReferAFriendLink();

                if (string.IsNullOrEmpty(ReferralLink))
                {
                    // Reached only when no link is known locally. A null response or body leaves
                    // the link null, and that null is returned as it is.
                    var response = await _dialerToServerService.GetReferAFrinedCountAndLink();
                    ReferralLink = response?.body?.ReferalLink;

                    if (!string.IsNullOrEmpty(ReferralLink))
                    {
                        // Written to the profile only when the server returned a non-empty link.
                        AtomModel.Profile.body.ReferralLink = ReferralLink;
                    }
                }


                return ReferralLink;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            // Reached only after an exception, so callers get an empty string rather than null in
            // that case.
            return string.Empty;
        }

        private void InitializeLinkCopiedNotifTimer()
        {
            // The interval is 800 ms. AutoReset would repeat the tick, but the handler disposes
            // the timer on its first tick, so it fires once.
            LinkCopiedNotifTimer = new Timer(800);
            LinkCopiedNotifTimer.Elapsed += LinkCopiedNotifTimer_Elapsed;
            LinkCopiedNotifTimer.AutoReset = true;
            LinkCopiedNotifTimer.Start();
        }

        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread. It only lowers the
        /// bound flag and disposes the sender.
        /// </summary>
        private void LinkCopiedNotifTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ShowLinkCopied = false;
            // the timer that fired, also when a second copy has put a newer one in LinkCopiedNotifTimer
            ((Timer)sender).Dispose();
        }

        #endregion

        #region Mixpanel Methods
        /// <summary>
        /// Fixed properties for the share action: screen, interface and initiator.
        /// </summary>
        private Dictionary<string, object> GetShareButtonMixpanelProperties()
        {
            Dictionary<string, object> _eventProperties = new Dictionary<string, object>
            {
                { "selected_interface_screen", "Refer a friend" },
                { "selected_interface", "Share button" },
                { "initiated_by", "User" }
            };
            return _eventProperties;
        }

        private Dictionary<string, object> GetMixpanelPropertiesForReferAFriendView()
        {
            Dictionary<string, object> masterListProperties = new Dictionary<string, object>();

            // A quick-connect tab is reported as Dashboard, compared case-insensitively through
            // ToLower. The field itself is rewritten, so later calls also see Dashboard. A null
            // tab stays null and is added as a null value.
            if (_lastActiveTab?.ToLower() == "quickconnect")
            {
                _lastActiveTab = "Dashboard";
            }

            masterListProperties.Add("selected_interface_screen", _lastActiveTab);

            // True means the screen was opened from the menu by the user. Otherwise the properties
            // attribute the visit to a popup from the session rating policy.
            if (Common.IsInitiatedByUser == true)
            {
                masterListProperties.Add("selected_interface", "Menu button");
                masterListProperties.Add("initiated_by", "User");
            }
            else
            {
                masterListProperties.Add("selected_interface", "Popup");
                masterListProperties.Add("initiated_by", "Session rating policy");
            }

            return masterListProperties;
        }


        #endregion
    }
}
