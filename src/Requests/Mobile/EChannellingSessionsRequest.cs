/*
 * Carries hospital, doctor number and specialization ids; none is required, so any combination may
 * be sent.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingSessionsRequest : BaseRequest
    {
        public string HospitalID { get; set; }
        public string DoctorNo { get; set; }
        public string SpecializationID { get; set; }
    }
}
