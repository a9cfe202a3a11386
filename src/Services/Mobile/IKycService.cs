using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares Kyc operations: create a request, resubmit data, list all, update status and read a
    /// user's status. Each takes its own request type and returns a BaseResponse task.
    /// </summary>
    public interface IKycService
    {
        Task<BaseResponse> CreateKycRequest(KycCreateRequest request);
        Task<BaseResponse> ReSubmitData(KycReSubmitRequest request);
        Task<BaseResponse> GetAllKycs(GetAllKycsRequest request);
        Task<BaseResponse> UpdateKycStatus(UpdateKycStatusRequest request);
        Task<BaseResponse> GetUserKycStatus(BaseRequest request);
    }
}
