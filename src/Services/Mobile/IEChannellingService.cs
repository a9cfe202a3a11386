/*
 * Declares the EChannelling operations. It has lookups for initial data, doctors, sessions, the
 * next appointment number and appointment data, plus an approximate. Booking comes in plain and
 * 3DS variants sharing EChannellingBookingRequest, with a raw-payload callback and a final-status
 * check. It also has patient save, list, edit and delete, and a transaction listing. Each
 * operation returns a BaseResponse task.
 */
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    public interface IEChannellingService
    {
        Task<BaseResponse> GetInitialData(BaseRequest request);
        Task<BaseResponse> GetDoctorList(EChannellingDoctorListRequest request);
        Task<BaseResponse> GetSessionList(EChannellingSessionsRequest request);
        /// <summary>
        /// NextAppointmnetNumber and GetApproxymate keep these exact spellings; callers and
        /// implementations must match them.
        /// </summary>
        Task<BaseResponse> NextAppointmnetNumber(EChannellingNextAppointmentRequest request);
        Task<BaseResponse> GetAppointmentData(EChannellingGetAppointmentDataRequest request);
        Task<BaseResponse> GetApproxymate(EChannellingGetApproxymateRequest request);
        Task<BaseResponse> BookAppointment(EChannellingBookingRequest request);
        Task<BaseResponse> BookAppointment3DS(EChannellingBookingRequest request);
        /// <summary>
        /// Takes a long id and an unparsed string payload instead of a request object.
        /// </summary>
        Task<BaseResponse> PaymentCallback3DS(long id, string payload);
        Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request);
        Task<BaseResponse> SavePatient(EChannellingSavePatientRequest request);
        /// <summary>
        /// Takes only a BaseRequest, with no patient-specific filter type.
        /// </summary>
        Task<BaseResponse> GetPatients(BaseRequest request);
        Task<BaseResponse> EditPatient(EChannellingEditPatientRequest request);
        Task<BaseResponse> DeletePatient(EChannellingDeletePatientRequest request);
        Task<BaseResponse> GetEchannellingTransactions(EchannellingTransactionsRequest request);

    }
}
