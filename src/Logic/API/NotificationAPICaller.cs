/*
 * Calls the notification endpoints: two GETs return the deserialized list or a single
 * notification, and two PUTs with no body mark all or one notification as read, returning status,
 * error and, on HTTP 200, the deserialized reply.
 */
using RenveTecCommon.Models;
using System;
using System.Threading.Tasks;

namespace RenveTec.Logic.API
{
    class NotificationAPICaller : BaseAPICaller
    {
        public async Task<MobileNotificationListVM> GetNotifications()
        {
            string url = $"https://im.api.company.example/renvetec/api/notifications";
            // Yields null when no access token is obtained or the body is "[]".
            return await GetRequestAsync<MobileNotificationListVM>(url);
        }

        public async Task<MobileNotificationVM> GetNotification(int id)
        {
            string url = $"https://im.api.company.example/renvetec/api/notifications/{id}";
            return await GetRequestAsync<MobileNotificationVM>(url);
        }

        public async Task<HttpResponseConverted<MobileNotificationListVM>> ReadAllNotifications()
        {
            string url = $"https://im.api.company.example/renvetec/api/notifications/readAll";
            // Passing null leaves the PUT without content.
            return await PutRequestAsync<MobileNotificationListVM>(url, null);
        }

        public async Task<HttpResponseConverted<int?>> ReadNotification(int id)
        {
            string url = $"https://im.api.company.example/renvetec/api/notifications/{id}/read";
            return await PutRequestAsync<int?>(url, null);
        }
    }
}
