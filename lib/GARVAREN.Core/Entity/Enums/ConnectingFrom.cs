namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Which kind of location a connection was asked for.
    /// </summary>
    public enum ConnectingFrom
    {
        Quickconnect,
        Country,
        City,
        Dedicated,
        CountryFromSidePanel,
        LocationFromSidePanel,
        CountryTrayHistory,
        CityTrayHistory
    }
}
