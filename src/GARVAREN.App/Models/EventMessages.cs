/*
 * Plain message types with auto-properties and no behaviour, passed between view models through
 * the event aggregator. Receivers pick messages by type, so the empty classes carry meaning by
 * their type alone. Fields a sender leaves unset arrive as false, null or 0.
 */
using System;
using Caliburn.Micro;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;

namespace GARVAREN.App.Models
{
    // The messages the view models send one another through the IEventAggregator.

    /// <summary>
    /// Sign-in result and the dashboard's navigation requests.
    /// </summary>
    public class OnLoginAttemptMessage
    {
        public string UserName { get; set; }
        public bool IsLoginSuccessful { get; set; }
        public bool ShowLogin { get; set; }
        /// <summary>
        /// The Show and OpenMenu flags are independent. Nothing here stops more than one from being
        /// true, so the receiver decides which one wins.
        /// </summary>
        public bool ShowDashboard { get; set; }
        public bool ShowProtocol { get; set; }
        public bool ShowSettings { get; set; }
        public bool ShowSplitTunneling { get; set; }
        public bool OpenMenu { get; set; }
        public bool IsCenter { get; set; }
    }

    public class OnLogoutAttemptMessage
    {
        public bool IsLogoutUser { get; set; }
        public bool ClearTrayIcon { get; set; }
    }

    public class OnViewAuthenticationCodeScreenRequest
    {
    }

    public class OnViewActivateLoginScreenOnCancelRequest
    {
    }

    public class OnLoginWithGrantCodeRequest
    {
        public string GrantCode { get; set; }
    }

    public class OnShowOverlay
    {
        public bool ShowOverlayScreen { get; set; }
    }

    public class OnAppExitRequest
    {
        /// <summary>
        /// Both default to false, so a sender must set them for the app to relaunch or disconnect
        /// on exit.
        /// </summary>
        public bool ShouldRelaunch { get; set; }
        public bool ShouldDisconnect { get; set; }
    }

    /// <summary>
    /// The dashboard's banner: shown while IsError, with its text, colour and action.
    /// </summary>
    public class OnErrorMessage
    {
        /// <summary>
        /// Common.ErrorMessageForAPIFailure fills IsError, Heading, Message, BackgroundColor (a hex
        /// string such as #FFD5D5) and ShowCloseButton. It leaves the button fields, Action,
        /// RetryAble and Code at their defaults, and Common.UtcError holds one of these messages.
        /// </summary>
        public bool IsError { get; set; }
        public string Message { get; set; }
        public string Heading { get; set; }
        public string ActionButtonText { get; set; }
        public string ActionButtonUrl { get; set; }
        public string BackgroundColor { get; set; }
        public bool ShowCloseButton { get; set; }
        public string Action { get; set; }
        public bool RetryAble { get; set; }
        public int Code { get; set; }
    }

    public class NavigateToRequest
    {
        /// <summary>
        /// Holds a Type, not an instance. SelectedSettingsTab falls back to the enum's zero value
        /// when it isn't set.
        /// </summary>
        public Type ViewModelType { get; set; }
        public SettingsTab SelectedSettingsTab { get; set; }
    }

    public class OnNavigateToUrl
    {
        public string UrlName { get; set; }
    }

    public class ConnectionRequest
    {
        public string Protocol { get; set; }
    }

    public class ShowP2PLocations
    {
    }

    public class RefreshAddonDetails
    {
        public SubscriptionAddonType AddonType { get; set; }
    }

    public class OnUserSwitchedRequest
    {
    }

    public class OnShowSwitchAccountRequest
    {
    }

    public class OnUpdateDedicatedIP
    {
    }

    public class OnShowLoader
    {
        public bool OnFav { get; set; }
    }

    public class OnShowSwitchAccountLoader
    {
        public bool ShowSwitchAccountLoader { get; set; }
    }

    public class OnShowFetchingUserNamesLoader
    {
        public bool ShowFetchingUserNamesLoader { get; set; }
    }

    public class OnShowInitializingSdkLoader
    {
        /// <summary>
        /// Kept apart from the loader flag, so hiding the loader says nothing on whether SDK
        /// start-up worked.
        /// </summary>
        public bool ShowInitializingSdkLoader { get; set; }
        public bool IsSdkInitializationSuccessful { get; set; }
    }

    public class OnAutoConnecAfterAppLaunch
    {
    }

    public class OnChangeShowMinimizeToTrayNotificationSetting
    {
        public bool Value { get; set; }
    }

    public class OnClearPreference
    {
        public bool ClearCountryViewModelProps { get; set; }
    }

    /// <summary>
    /// The location picked in SpecificLocationView, as Settings shows it.
    /// </summary>
    public class OnSelectSpecificLocation
    {
        public string SelectedLocation { get; set; }
        public string SelectedLocationFlag { get; set; }
    }

    /// <summary>
    /// The applications listed in SplitAppsListView for split tunnelling.
    /// </summary>
    public class OnSelectSpecificApplication
    {
        /// <summary>
        /// The message passes a reference to the sender's collection, so any change the receiver
        /// makes is seen by the sender too.
        /// </summary>
        public BindableCollection<ApplicationListModel> Applications { get; set; }
    }
}
