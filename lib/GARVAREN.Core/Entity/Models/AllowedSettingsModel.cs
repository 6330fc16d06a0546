/*
 * Eleven bool flags, each an auto-property initialized to true, so a fresh instance has every flag
 * on until code sets one to false.
 */
namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// Which settings the app offers; all are offered unless switched off.
    /// </summary>
    public class AllowedSettingsModel
    {
        public bool AutoConnect { get; set; } = true;

        public bool AutoLaunch { get; set; } = true;

        public bool AutoUpdate { get; set; } = true;

        public bool ShowNotifications { get; set; } = true;

        public bool ClearAllPreferences { get; set; } = true;

        /// <summary>
        /// AutomaticProtocol and ManualProtocol are separate flags, and nothing here stops both
        /// from being false at once.
        /// </summary>
        public bool AutomaticProtocol { get; set; } = true;

        public bool ManualProtocol { get; set; } = true;

        public bool ConnectToFallback { get; set; } = true;

        public bool IKS { get; set; } = true;

        public bool SplitTunneling { get; set; } = true;

        public bool Language { get; set; } = true;
    }
}
