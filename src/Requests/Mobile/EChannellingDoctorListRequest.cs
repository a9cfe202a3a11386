/*
 * Selects doctors by required hospital and specialization ids, with an optional Name also passed
 * along.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingDoctorListRequest : BaseRequest
    {
        [Required]
        public string HospitalID { get; set; }
        [Required]
        public string SpecializationID { get; set; }
        public string Name { get; set; }
    }
}
