/*
 * Carries a required country string and a required date, with no members beyond those inherited
 * from BaseRequest.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class AdvertisementGetByCountryRequest : BaseRequest
    {
        [Required]
        public string country { get; set; }

        [Required]
        public DateTime date { get; set; }
    }
}
