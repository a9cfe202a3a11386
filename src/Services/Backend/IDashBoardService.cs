/*
 * Declares the dashboard queries, all returning BaseResponse tasks. Five take no arguments and so
 * cannot be filtered by the caller. TotalTransactionValues, GetTransactionCount and
 * GetTransactionValue accept a DashboardGetTransactionRequest.
 */
using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    public interface IDashBoardService
    {
        Task<BaseResponse> TotalCountsAndValues();
        Task<BaseResponse> TotalTransactionValues(DashboardGetTransactionRequest request);
        Task<BaseResponse> GetTotalTransactionsByMonth();
        Task<BaseResponse> GetAppUsersByCountry();
        Task<BaseResponse> CurrencyWiseTransactionValues();
        Task<BaseResponse> OverallTransactionCounts();
        Task<BaseResponse> GetTransactionCount(DashboardGetTransactionRequest request);
        Task<BaseResponse> GetTransactionValue(DashboardGetTransactionRequest request);
    }
}
