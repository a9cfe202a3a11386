/*
 * Mobile transaction history: CEFT transfers and all others, both queried with the same request
 * type.
 */
using ApplicationCore.Common;
using WelreRix.Requests.Mobile;

namespace WelreRix.Services.Mobile
{
    public interface ITranHistoryService
    {
        Task<BaseResponse> CEFTHistory(MobileGetTranHistoryRequest request);
        Task<BaseResponse> OtherHistory(MobileGetTranHistoryRequest request);
    }
}
