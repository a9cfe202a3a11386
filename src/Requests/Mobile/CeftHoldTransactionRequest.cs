/*
 * Carries a required transaction id and an optional, nullable description text.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CeftHoldTransactionRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }

        public string? description { get; set; }
    }
}
