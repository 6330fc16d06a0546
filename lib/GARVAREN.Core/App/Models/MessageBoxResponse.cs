namespace GARVAREN.App.Models
{
    /// <summary>
    /// Which button closed a message box.
    /// </summary>
    public enum MessageBoxResponse
    {
        Primary,
        Secondary,
        Tertiary
    }
}
