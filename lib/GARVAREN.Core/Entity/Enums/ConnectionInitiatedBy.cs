namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Who started a connection.
    /// </summary>
    public enum ConnectionInitiatedBy
    {
        User,
        System,
        QuickConnect,
        Tray
    }
}
