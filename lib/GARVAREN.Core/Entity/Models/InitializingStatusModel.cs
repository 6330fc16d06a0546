namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The outcome of initializing the VPN SDK.
    /// </summary>
    public class InitializingStatusModel
    {
        public bool IsInitializingSuccess { get; set; }
    }
}
