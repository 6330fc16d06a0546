namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Result of the last update check: nothing pending, no newer version, or an update found
    /// while connected that is offered after the disconnect (AUTO).
    /// </summary>
    public enum UpdateType
    {
        None,
        NoUpdate,
        AUTO
    }
}
