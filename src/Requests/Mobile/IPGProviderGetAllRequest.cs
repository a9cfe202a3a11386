/*
 * Carries a currency code and amount, both required, for listing IPG providers.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Mobile
{
    public class IPGProviderGetAllRequest : BaseRequest
    {
        [Required]
        public string CurrencyCode { get; set; }

        [Required]
        public double Amount { get; set; }
    }
}
