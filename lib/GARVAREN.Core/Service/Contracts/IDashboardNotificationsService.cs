using GARVAREN.Entity.Models;

namespace GARVAREN.Service.Contracts
{
    public interface IDashboardNotificationsService
    {
        /// <summary>The newest notice for the dashboard, or null when there is none or the server can't be reached.</summary>
        DashboardNotificationModel GetNotification();
    }
}
