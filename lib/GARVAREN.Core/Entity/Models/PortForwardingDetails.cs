using GARVAREN.Entity.Enums;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The account's port forwarding state as the connection details show it.
    /// </summary>
    public class PortForwardingDetails
    {
        public PortForwardingDetailsStatus Status { get; set; }
        /// <summary>The enabled ports, comma separated (DefinedPortsEnabled).</summary>
        public string PortNumbers { get; set; }
    }
}
