/*
 * Exposes doctor appointment booking under api/mobile/echannelling, with each POST action
 * forwarding to IEChannellingService through Reply. Every action except callback-3ds carries
 * MobileAuthorize. The routes cover initial-data, doctors, sessions, next-number, appointment-data
 * and approximates; booking through book or book-3ds, both binding the same
 * EChannellingBookingRequest; the callback and final-status; and saved patients under patients.
 * Only initial-data and patients pass Caller, and the rest pass their posted request.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Doctor appointments from the app; the card gateway calls callback-3ds.
    /// </summary>
    [Route("api/mobile/echannelling")]
    public class EChannellingController : WelreRixController
    {
        private readonly IEChannellingService _eChannellingService;

        public EChannellingController(IEChannellingService service)
        {
            _eChannellingService = service;
        }

        [MobileAuthorize]
        [HttpPost("initial-data")]
        public Task<IActionResult> InitialData() => Reply(_eChannellingService.GetInitialData(Caller));

        [MobileAuthorize]
        [HttpPost("doctors")]
        public Task<IActionResult> Doctors(EChannellingDoctorListRequest request) => Reply(_eChannellingService.GetDoctorList(request));

        [MobileAuthorize]
        [HttpPost("sessions")]
        public Task<IActionResult> Sessions(EChannellingSessionsRequest request) => Reply(_eChannellingService.GetSessionList(request));

        /// <summary>
        /// Forwards to NextAppointmnetNumber, spelled as the service declares it; renaming the call
        /// here alone would not compile.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("next-number")]
        public Task<IActionResult> NextNumber(EChannellingNextAppointmentRequest request) => Reply(_eChannellingService.NextAppointmnetNumber(request));

        [MobileAuthorize]
        [HttpPost("appointment-data")]
        public Task<IActionResult> AppointmentData(EChannellingGetAppointmentDataRequest request) => Reply(_eChannellingService.GetAppointmentData(request));

        /// <summary>
        /// The service method is GetApproxymate and the request type is
        /// EChannellingGetApproxymateRequest, unlike the Approximates names used in the biller,
        /// CEFT and Thyaga controllers.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("approximates")]
        public Task<IActionResult> Approximates(EChannellingGetApproxymateRequest request) => Reply(_eChannellingService.GetApproxymate(request));

        [MobileAuthorize]
        [HttpPost("book")]
        public Task<IActionResult> Book(EChannellingBookingRequest request) => Reply(_eChannellingService.BookAppointment(request));

        [MobileAuthorize]
        [HttpPost("book-3ds")]
        public Task<IActionResult> Book3ds(EChannellingBookingRequest request) => Reply(_eChannellingService.BookAppointment3DS(request));

        /// <summary>
        /// The route id binds to a long, and BodyText is awaited before PaymentCallback3DS runs. No
        /// MobileAuthorize is applied.
        /// </summary>
        [HttpPost("callback-3ds/{id}")]
        public async Task<IActionResult> Callback3ds(long id) => await Reply(_eChannellingService.PaymentCallback3DS(id, await BodyText()));

        [MobileAuthorize]
        [HttpPost("final-status")]
        public Task<IActionResult> FinalStatus(GetFinalTransactionStatusRequest request) => Reply(_eChannellingService.GetFinalTransactionStatus(request));

        [MobileAuthorize]
        [HttpPost("patients/save")]
        public Task<IActionResult> PatientsSave(EChannellingSavePatientRequest request) => Reply(_eChannellingService.SavePatient(request));

        /// <summary>
        /// The bare patients route reads no body and passes only Caller, while the save, edit and
        /// delete routes beneath it each bind their own request.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("patients")]
        public Task<IActionResult> Patients() => Reply(_eChannellingService.GetPatients(Caller));

        [MobileAuthorize]
        [HttpPost("patients/edit")]
        public Task<IActionResult> PatientsEdit(EChannellingEditPatientRequest request) => Reply(_eChannellingService.EditPatient(request));

        [MobileAuthorize]
        [HttpPost("patients/delete")]
        public Task<IActionResult> PatientsDelete(EChannellingDeletePatientRequest request) => Reply(_eChannellingService.DeletePatient(request));
    }
}
