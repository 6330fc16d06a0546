using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.App.Views;
using GARVAREN.Core.Exceptions;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Checks the server's update information and offers a newer version in the UpdateBox.
    /// </summary>
    public class UpdateViewModel
    {
        private readonly IDialerToServerService _dialerToServerService;

        public UpdateViewModel(IDialerToServerService dialerToServerService)
        {
            _dialerToServerService = dialerToServerService;
        }

        /// <summary>
        /// Without a newer version AtomModel.UpdateType is NoUpdate (Settings then tells the user who asked);
        /// when the server can't be reached the user who asked is told so.
        /// A newer version found by an automatic check while the VPN is up waits for the disconnect (UpdateType AUTO);
        /// otherwise the UpdateBox asks to install it, without "No" when the update is forced.
        /// </summary>
        /// <param name="isRequestedByUser">The user asked (Settings refuses that while connected).</param>
        public async Task AutoUpdate(bool isRequestedByUser = false)
        {
            UpdateBody update;
            try
            {
                update = (await _dialerToServerService.GetUpdateInformation())?.body;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is GARVARENCoreException)
            {
                AtomModel.UpdateType = UpdateType.None;
                if (isRequestedByUser)
                {
                    MessageBoxExtended.Show(Resources.NetworkError, Resources.MessageBoxAlertCaption, MessageBoxButton.OK);
                }
                return;
            }
            if (update == null || !Version.TryParse(update.version, out var liveVersion)
                || liveVersion <= typeof(App).Assembly.GetName().Version)
            {
                AtomModel.UpdateType = UpdateType.NoUpdate;
                return;
            }

            AtomModel.IsUpdateForced = update.force_update;
            AtomModel.IsAutoUpdateEnabled = Settings.Default.AutoUpdate;
            if (!isRequestedByUser && (AtomModel.IsConnected || AtomModel.IsConnecting))
            {
                AtomModel.UpdateType = UpdateType.AUTO;
                return;
            }

            AtomModel.UpdateType = UpdateType.None;
            UpdateBox.Show(!update.force_update, update.release_notes_url, update.version, update.setup_url);
        }
    }
}
