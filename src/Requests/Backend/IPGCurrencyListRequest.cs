/*
 * Names the IPG provider by bank code; Required rejects a null or empty code.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class IPGCurrencyListRequest : BaseRequest
    {
        [Required]
        public string provider_bank_code { get; set; }
    }
}
