/*
 * Carries everything an EChannelling booking needs: caller phone, patient details, hospital and
 * doctor ids and names, session day, date and arrival time, the three charges, and the card used
 * to pay. Every field except AppointmentNo and Cvv is marked required.
 */
using WelreRix.Requests;
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingBookingRequest : BaseRequest
    {
        [Required]
        public string Reference { get; set; }

        [Required]
        public string PhoneNumber { get; set; }

        [Required]
        public string Title { get; set; }

        [Required]
        public string PatientName { get; set; }

        [Required]
        public string PatientUID { get; set; }

        /// <summary>
        /// PatientNo is an int, so Required can never reject it; a missing value arrives as 0.
        /// </summary>
        [Required]
        public int PatientNo { get; set; }

        public string AppointmentNo { get; set; }

        [Required]
        public string HospitalID { get; set; }

        [Required]
        public string HospitalName { get; set; }

        [Required]
        public string DoctorID { get; set; }

        [Required]
        public string DoctorName { get; set; }

        [Required]
        public string TheDay { get; set; }

        [Required]
        public string TheDate { get; set; }

        [Required]
        public string ArriveTime { get; set; }
        /// <summary>
        /// The charges carry no range attribute, and Required never fails on a double, so any
        /// value, 0 included, validates.
        /// </summary>
        [Required]
        public double HospitalCharge { get; set; }
        [Required]
        public double DoctorCharge { get; set; }
        [Required]
        public double EchCharge { get; set; }

        //Charge
        [Required]
        public string CardId { get; set; }

        [Required]
        public string CardBrand { get; set; }

        [Required]
        public string CurrencyCode { get; set; }

        [Required]
        public string ProviderBankCode { get; set; }
        public string Cvv { get; set; }

    }
}
