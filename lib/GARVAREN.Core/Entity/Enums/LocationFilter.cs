namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Server filters of the locations list.
    /// </summary>
    public enum LocationFilter
    {
        /// <summary>
        /// All is the first value, so it is also the default of an unset LocationFilter.
        /// </summary>
        All,
        Obfuscate,
        P2P,
        QR,
        Tor,
        Virtual,
        Favorite
    }
}
