/*
 * A thin layer over a new NotificationAPICaller per call. The two fetches wrap the returned view
 * models in Notification objects and give null when the API returns null. The two read calls hand
 * back the API's converted response as is.
 */
namespace RenveTec.Logic.Services
{
    public class NotificationService
    {
        public async Task<List<Notification>> GetNotifications()
        {
            NotificationAPICaller api = new NotificationAPICaller();
            MobileNotificationListVM result = await api.GetNotifications();
            if (result is not null)
            {
                // Each notification in the list becomes one Notification, in the order the API
                // returned.
                return result.Notifications
                    .Select(n => new Notification(n))
                    .ToList();
            }
            return null;
        }

        public async Task<Notification> GetNotification(int id)
        {
            NotificationAPICaller api = new NotificationAPICaller();
            MobileNotificationVM result = await api.GetNotification(id);
            if (result is not null)
            {
                return new Notification(result);
            }
            return null;
        }

        public async Task<HttpResponseConverted<MobileNotificationListVM>> ReadAllNotifications()
        {
            NotificationAPICaller api = new NotificationAPICaller();
            return await api.ReadAllNotifications();
        }

        public async Task<HttpResponseConverted<int?>> ReadNotification(int id)
        {
            NotificationAPICaller api = new NotificationAPICaller();
            return await api.ReadNotification(id);
        }
    }
}
