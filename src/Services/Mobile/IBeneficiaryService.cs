using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares beneficiary create, edit, delete and list operations. Each returns a BaseResponse
    /// task, and List takes only a BaseRequest.
    /// </summary>
    public interface IBeneficiaryService
    {
        Task<BaseResponse> Create(BeneficiaryCreateRequest request);
        Task<BaseResponse> Edit(BeneficiaryEditRequest request);
        Task<BaseResponse> Delete(BeneficiaryDeleteRequest request);
        Task<BaseResponse> List(ApplicationCore.Common.BaseRequest request);

    }
}
