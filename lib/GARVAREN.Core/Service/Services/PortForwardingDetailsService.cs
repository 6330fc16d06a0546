/*
 * Turns the port-forwarding reply into the status and port text the app shows. A header code other
 * than 200 gives Failed, and so does any of the three caught exception kinds. Any other exception
 * propagates.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GARVAREN.Core.Exceptions;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    public class PortForwardingDetailsService : IPortForwardingDetailsService
    {
        public async Task<PortForwardingDetails> GetPortForwardingDetails()
        {
            try
            {
                var reply = await ApiClient.Send<PortForwardingReply>(HttpMethod.Get, "/api/port-forwarding").ConfigureAwait(false);
                var body = reply.header?.response_code == 200 ? reply.body : null;
                // The checks run in order, so an ineligible account is reported even when
                // all_ports is set. For example, eligible with all_ports false and ports 80 and
                // 443 gives DefinedPortsEnabled and "80, 443". An empty list gives None and "",
                // and a null list gives None and null.
                return new PortForwardingDetails
                {
                    Status = body == null ? PortForwardingDetailsStatus.Failed
                        : !body.eligible ? PortForwardingDetailsStatus.IneligibleAccount
                        : body.all_ports ? PortForwardingDetailsStatus.AllPortsEnabled
                        : body.ports?.Count > 0 ? PortForwardingDetailsStatus.DefinedPortsEnabled
                        : PortForwardingDetailsStatus.None,
                    PortNumbers = body?.ports == null ? null : string.Join(", ", body.ports)
                };
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is GARVARENCoreException)
            {
                return new PortForwardingDetails { Status = PortForwardingDetailsStatus.Failed };
            }
        }
    }
}
