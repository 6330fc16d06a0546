namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// State of the VPN connection.
    /// </summary>
    public enum CurrentStatus
    {
        Disconnected,
        Connecting,
        Connected
    }
}
