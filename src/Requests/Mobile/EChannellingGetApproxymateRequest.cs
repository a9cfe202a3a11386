/*
 * Carries the card id, brand, provider bank and currency together with the hospital, doctor and
 * Ech charges, all required, for an approximate amount lookup.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingGetApproxymateRequest:BaseRequest
    {
        [Required]
        public string cardID { get; set; }


        //Charge
        [Required]
        public double HospitalCharge { get; set; }

        [Required]
        public double DoctorCharge { get; set; }
        /// <summary>
        /// Required never fails on a double because it cannot be null, so an omitted charge is seen
        /// as 0.
        /// </summary>
        [Required]
        public double EchCharge { get; set; }
        [Required]
        public string CardBrand { get; set; }
        [Required]
        public string CurrencyCode { get; set; }
        [Required]
        public string ProviderBankCode { get; set; }
    }
}
