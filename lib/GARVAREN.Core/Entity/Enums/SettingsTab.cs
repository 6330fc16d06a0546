namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Index of a settings tab (General is tab 0).
    /// </summary>
    public enum SettingsTab
    {
        Protocol = 1,
        Split,
        Language
    }
}
