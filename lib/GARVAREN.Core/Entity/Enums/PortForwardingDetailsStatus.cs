namespace GARVAREN.Entity.Enums
{
    /// <summary>
    /// Result of asking which ports are forwarded for the account.
    /// </summary>
    public enum PortForwardingDetailsStatus
    {
        None,
        IneligibleAccount,
        AllPortsEnabled,
        DefinedPortsEnabled,
        PortEnabled,
        Failed
    }
}
