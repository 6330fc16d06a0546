using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// State the dashboard and Settings share while a deep link is handled.
    /// </summary>
    public class CommonProperties : ICommonProperties
    {
        public bool IsHidePopupsForDeepLinkActions { get; set; }
    }
}
