/*
 * Carries the required categoryId, a string, whose billers are requested.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileGetBillersRequest : BaseRequest
    {
        [Required]
        public string categoryId { get; set; }
    }
}
