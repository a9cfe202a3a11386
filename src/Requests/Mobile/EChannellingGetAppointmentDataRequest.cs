/*
 * Carries the caller, patient, hospital and doctor ids, session day, date and start time, plus the
 * paying card's id, brand, provider bank and currency, all required, for an appointment data
 * lookup.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingGetAppointmentDataRequest:BaseRequest
    {
        [Required]
        public string PhoneNumber { get; set; }

        [Required]
        public string Title { get; set; }

        [Required]
        public string PatientName { get; set; }

        [Required]
        public string PatientUID { get; set; }

        
        /// <summary>
        /// Unlike the booking request, only the hospital and doctor ids are sent here, with no
        /// names and no charges.
        /// </summary>
        [Required]
        public string HospitalID { get; set; }

        [Required]
        public string DoctorID { get; set; }

        [Required]
        public string TheDay { get; set; }

        [Required]
        public string TheDate { get; set; }
        [Required]
        public string StartTime { get; set; }

        [Required]
        public string cardID { get; set; }
        [Required]
        public string CardBrand { get; set; }
        [Required]
        public string ProviderBankCode { get; set; }
        [Required]
        public string CurrencyCode { get; set; }
    }
}
