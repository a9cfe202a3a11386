/*
 * Carries a new patient's name, mobile number and uid, all required, plus an optional title and
 * email.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingSavePatientRequest:BaseRequest
    {
        public string title { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string mobile_number { get; set; }
        public string email { get; set; }
        [Required]
        public string uid { get; set; }
    }
}
