/*
 * Carries a required channel identifier string and a numeric transaction id for a card payment
 * notification.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CardPaymentNotificationRequest : BaseRequest
    {
        [Required]
        public string ChannelID { get; set; }

        [Required]
        public long TranID { get; set; }
    }
}
