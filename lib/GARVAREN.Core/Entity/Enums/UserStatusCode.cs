namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Account status strings as the server sends them (VpnUsername.status, profile body.Status).
    /// </summary>
    public enum UserStatusCode
    {
        Expired,
        Disabled
    }
}
