using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares IPG currency list, save and approval operations, each returning a BaseResponse
    /// task.
    /// </summary>
    public interface IIPGCurrencyService
    {
        Task<BaseResponse> List(IPGCurrencyListRequest request);
        Task<BaseResponse> Save(IPGCurrencyCreateRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
    }
}
