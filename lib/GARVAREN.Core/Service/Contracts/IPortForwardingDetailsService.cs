using System.Threading.Tasks;
using GARVAREN.Entity.Models;

namespace GARVAREN.Service.Contracts
{
    /// <summary>
    /// A single async read; callers check the Status of the result before they use its other
    /// fields.
    /// </summary>
    public interface IPortForwardingDetailsService
    {
        /// <summary>The account's port forwarding state; Status Failed when the server can't tell.</summary>
        Task<PortForwardingDetails> GetPortForwardingDetails();
    }
}
