using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// The message box viewer ConnectionStatus holds (IMessageBoxViewer asks for no members; the boxes are MessageBoxExtended).
    /// </summary>
    public class MessageBoxViewer : IMessageBoxViewer
    {
    }
}
