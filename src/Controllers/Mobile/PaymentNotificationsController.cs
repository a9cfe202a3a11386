/*
 * Exposes one MobileAuthorize POST action, card-payment, that passes the posted
 * CardPaymentNotificationRequest to CardPaymentNotification and returns through Reply. The service
 * is INotificationService from WelreRix.Services, not the INotificationsService used by
 * NotificationsController.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Card-payment notices, passed on to the notification API.
    /// </summary>
    [Route("api/mobile/payment-notifications")]
    public class PaymentNotificationsController : WelreRixController
    {
        private readonly INotificationService _notificationService;

        public PaymentNotificationsController(INotificationService service)
        {
            _notificationService = service;
        }

        [MobileAuthorize]
        [HttpPost("card-payment")]
        public Task<IActionResult> CardPayment(CardPaymentNotificationRequest request) => Reply(_notificationService.CardPaymentNotification(request));
    }
}
