namespace GARVAREN.App.Interface
{
    /// <summary>
    /// The Home screen's view, as ConnectionStatus keeps it.
    /// </summary>
    public interface IQuickConnectView
    {
    }
}
