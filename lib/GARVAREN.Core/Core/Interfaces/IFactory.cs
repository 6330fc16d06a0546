namespace GARVAREN.Core.Interfaces
{
    /// <summary>
    /// The factory the sign-in screen is given by the container.
    /// </summary>
    public interface IFactory
    {
    }
}
