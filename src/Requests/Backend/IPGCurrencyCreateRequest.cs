/*
 * Names an IPG provider by bank code along with its currency list; Required fails only on a null
 * list, so an empty list passes.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class IPGCurrencyCreateRequest : BaseRequest
    {
        [Required]
        public string provider_bank_code { get; set; }
        [Required]
        public List<IPGCurrencyData> currencies { get; set; }
    }
}
