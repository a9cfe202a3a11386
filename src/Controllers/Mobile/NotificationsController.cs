/*
 * Exposes notifications under api/mobile/notifications through INotificationsService, with both
 * POST actions carrying MobileAuthorize and returning through Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Notifications for the app's user.
    /// </summary>
    [Route("api/mobile/notifications")]
    public class NotificationsController : WelreRixController
    {
        private readonly INotificationsService _notificationsService;

        public NotificationsController(INotificationsService service)
        {
            _notificationsService = service;
        }

        [MobileAuthorize]
        [HttpPost("by-country")]
        public Task<IActionResult> ByCountry(NotificationGetByCountryRequest request) => Reply(_notificationsService.GetNotificationByCountry(request));

        /// <summary>
        /// Only the posted GetReadNotificationRequest reaches MarkNotificationAsRead, not Caller,
        /// and the same holds for by-country above.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("mark-read")]
        public Task<IActionResult> MarkRead(GetReadNotificationRequest request) => Reply(_notificationsService.MarkNotificationAsRead(request));
    }
}
