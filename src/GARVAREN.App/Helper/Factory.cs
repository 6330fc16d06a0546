using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// The factory the sign-in screen is given (IFactory asks for no members).
    /// </summary>
    public class Factory : IFactory
    {
    }
}
