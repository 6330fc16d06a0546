namespace GARVAREN.Core.Interfaces
{
    /// <summary>
    /// Shows the app's message boxes.
    /// </summary>
    public interface IMessageBoxViewer
    {
    }
}
