/*
 * Names by patientId the saved EChannelling patient record to delete.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingDeletePatientRequest:BaseRequest
    {
        [Required]
        public long patientId { get; set; }
    }
}
