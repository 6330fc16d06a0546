namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// The account and error dialogs.
    /// </summary>
    public enum MessageBoxFor
    {
        ExpiredUser,
        DisabledUser,
        InActiveUser,
        NonSubscribedUser,
        MultipleVpnUsernames,
        AccountNotAvailable,
        Problemencountered,
        MigrationAlert,
        VPNUserNotFound
    }
}
