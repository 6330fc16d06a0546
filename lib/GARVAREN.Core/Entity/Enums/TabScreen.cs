namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// The dashboard tab last shown.
    /// </summary>
    public enum TabScreen
    {
        Home,
        GARVARENSmartConnect,
        Support,
        ReferAFriend,
        Profile,
        GARVARENSetting,
        DedicatedIPLocations
    }
}
