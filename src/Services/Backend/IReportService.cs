using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    /// <summary>
    /// Declares settlement and activity reporting. The two Generate operations take only a
    /// BaseRequest. The Get operations take GetSettlementReportRequest or ActivityReportRequest,
    /// and every operation returns a BaseResponse task.
    /// </summary>
    public interface IReportService
    {
        Task<BaseResponse> GenerateCEFTSettlementReport(BaseRequest request);
        Task<BaseResponse> GenerateInstantCEFTSettlementReport(BaseRequest request);
        Task<BaseResponse> GetSettlementReport(GetSettlementReportRequest request);
        Task<BaseResponse> GetInstantCeftSettlementReport(GetSettlementReportRequest request);
        Task<BaseResponse> GetActivityLogReport(ActivityReportRequest request);
    }
}
