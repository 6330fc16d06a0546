/*
 * Asks the server for the dashboard notices without a token and returns the one with the highest
 * Id. Network failures, timeouts and API errors all give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GARVAREN.Core.Exceptions;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    public class DashboardNotificationsService : IDashboardNotificationsService
    {
        public DashboardNotificationModel GetNotification()
        {
            try
            {
                // With authorize false no token is sent and a 401 is not retried; the call blocks
                // until the reply arrives.
                var reply = ApiClient.Send<ApiReply<List<DashboardNotificationModel>>>(HttpMethod.Get, "/api/notifications", authorize: false)
                    .GetAwaiter().GetResult();
                // Example: Ids 3, 7 and 5 give the notice with Id 7; a missing body gives null.
                return reply.body?.OrderByDescending(n => n.Id).FirstOrDefault();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is GARVARENCoreException)
            {
                return null;
            }
        }
    }
}
