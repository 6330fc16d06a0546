namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// The screen a connection was started on.
    /// </summary>
    public enum SelectedInterfaceScreen
    {
        Dashboard,
        Panel,
        Location,
        Recent,
        ConnectOnLaunch
    }
}
