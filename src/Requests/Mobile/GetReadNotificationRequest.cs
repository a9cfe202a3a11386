/*
 * Carries one notificationId; it has no Required attribute, so 0 is accepted.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class GetReadNotificationRequest: BaseRequest
    {
        public long notificationId { get; set; }
    }
}
