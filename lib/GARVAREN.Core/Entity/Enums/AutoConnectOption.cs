using System.ComponentModel;

namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// What to connect to on launch; the description is the name saved in the user settings.
    /// </summary>
    public enum AutoConnectOption
    {
        [Description("Recommended Location")]
        FastestLocation,
        [Description("Recently Connected Location")]
        RecentlyConnected,
        [Description("Specific Location")]
        SpecificLocation
    }
}
