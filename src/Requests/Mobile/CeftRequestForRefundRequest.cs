/*
 * Carries only the required id of the transaction the refund is requested for.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CeftRequestForRefundRequest : BaseRequest
    {
        [Required]
        public long TransactionID { get; set; }
    }
}
