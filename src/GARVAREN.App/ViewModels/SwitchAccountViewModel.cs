/*
 * Shows a popup for choosing one of the VPN usernames held in Common. Activation copies
 * Common.VpnUsernames into a bindable collection, marks the stored selection and publishes an
 * overlay event to blur the screen behind. Switch writes the marked entry back to
 * Common.SelectedVpnUsername and clears the cancelled flag, while Cancel sets that flag. Both
 * remove the overlay before closing with a true or false result.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using GARVAREN.App.Models;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class SwitchAccountViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private bool _canSwitch;
        /// <summary>
        /// Starts as an empty collection so bindings have a list before activation fills it.
        /// </summary>
        private BindableCollection<VpnUsername> _vpnUsernames = new BindableCollection<VpnUsername>();
        public SwitchAccountViewModel(IEventAggregator events, IDialerToServerService dialerToServerService)
        {
            _events = events;
            _dialerToServerService = dialerToServerService;
        }        
        protected override async void OnActivate()
        {
            VpnUsernames = new BindableCollection<VpnUsername>(Common.VpnUsernames);
            //Mark the previously selected account.
            if (Common.SelectedVpnUsername != null)
            {
                SelectAccount(Common.SelectedVpnUsername);
            }
            AddBlurBackground();
        }
        /// <summary>
        /// Fire-and-forget publish: errors while raising the overlay event are swallowed, and
        /// callers continue without waiting.
        /// </summary>
        private async void AddBlurBackground()
        {
            try
            {
                await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = true });
            }
            catch (Exception)
            {

            }
        }
        private async void RemoveBlurBackground()
        {
            try
            {

                await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = false } );
            }
            catch (Exception)
            {

            }
        }
       
        protected override void OnViewLoaded(object view)
        {
        }
        public void Switch()
        {            
            try
            {
                // FirstOrDefault yields null when no entry is marked, and that null is stored as
                // the selection.
                Common.SelectedVpnUsername = VpnUsernames.Where(x => x.is_selected).FirstOrDefault();
                Common.SwitchAccountCancelled = false;
                //Hide blur background
                RemoveBlurBackground();
                //Close popup
                TryClose(true);
            }
            catch (Exception)
            {
                //Hide blur background
                RemoveBlurBackground();
                //Close popup
                TryClose(true);
            }
        }
        public void Cancel()
        {
            Common.SwitchAccountCancelled = true;
            RemoveBlurBackground();
            // Close popup
            TryClose(false);
        }
        public bool CanSwitch
        {
            get { return _canSwitch; }
            set
            {
                _canSwitch = value;
                NotifyOfPropertyChange(() => CanSwitch);
            }
        }
        public BindableCollection<VpnUsername> VpnUsernames
        {
            get { return _vpnUsernames; }
            set
            {
                _vpnUsernames = value;
                NotifyOfPropertyChange(() => VpnUsernames);
            }
        }
        /// <summary>
        /// Entries are matched by username string; only matches are marked, and a match also
        /// enables Switch. Picking b from a, b, c leaves a false, b true, c false and CanSwitch
        /// true. CanSwitch is never set back to false here.
        /// </summary>
        public void SelectAccount(VpnUsername vpnUserName)
        {
            foreach (VpnUsername vpnUsername in VpnUsernames)
            {
                if (vpnUsername.username == vpnUserName.username)
                {
                    vpnUsername.is_selected = true;
                    CanSwitch = true;
                }
                else
                {
                    vpnUsername.is_selected = false;
                }
            }
            // The loop changed the shared VpnUsername objects that the collection took from
            // Common.VpnUsernames. Wrapping them in a new collection keeps those flags, and the
            // setter's notification makes the list re-read them.
            this.VpnUsernames = new BindableCollection<VpnUsername>(Common.VpnUsernames);
        }
    }
}
