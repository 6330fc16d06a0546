namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Actions of error and notification buttons.
    /// </summary>
    public enum Action
    {
        url,
        dismiss,
        TryTobeThere,
        View,
        NavigateToZwift,
        Navigate,
        Protocol,
        Logout,
        Install
    }
}
