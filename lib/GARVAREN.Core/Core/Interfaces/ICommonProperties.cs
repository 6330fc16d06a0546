namespace GARVAREN.Core.Interfaces
{
    public interface ICommonProperties
    {
        /// <summary>
        /// A deep link is being handled: its actions show no popups.
        /// </summary>
        bool IsHidePopupsForDeepLinkActions { get; set; }
    }
}
