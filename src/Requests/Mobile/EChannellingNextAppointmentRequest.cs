/*
 * Carries a hospital id, doctor number, date and time for a next-appointment lookup; none is
 * marked required.
 */
using ApplicationCore.Common;
using System;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingNextAppointmentRequest:BaseRequest
    {
        public string HospitalID { get; set; }
        public string DoctorNo { get; set; }
        public DateTime Date { get; set; }
        public string Time { get; set; }
    }
}
