namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Where a connection was started from (AtomModel.ConnectedTo), and the state the connection
    /// panel was last set to by a screen (ConnectionStatus.ConnectedTo).
    /// </summary>
    public enum ConnectedTo
    {
        None,
        Disconnected,
        Connect,
        Country,
        City,
        Location,
        QuickConnect,
        Fastest,
        RecentLocation,
        FavoriteLocation,
        DedicatedIp,
        AutoConnectFeature,
        TrayIcon,
        CloseConnect,
        CLI
    }
}
