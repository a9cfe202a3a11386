/*
 * Dashboard figure endpoints, each a POST forwarding to the injected dashboard service and passing
 * the result to Reply; actions with no body pass nothing to the service, not even Caller.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Dashboard figures.
    /// </summary>
    [Route("api/backend/dashboard")]
    public class DashboardController : WelreRixController
    {
        private readonly IDashBoardService _dashboardService;

        public DashboardController(IDashBoardService service)
        {
            _dashboardService = service;
        }

        /// <summary>
        /// Every action here has a bare Authorize with no permission names.
        /// </summary>
        [Authorize]
        [HttpPost("totals")]
        public Task<IActionResult> Totals() => Reply(_dashboardService.TotalCountsAndValues());

        /// <summary>
        /// Transaction-values, transaction-count and transaction-value are the three actions that
        /// take a DashboardGetTransactionRequest.
        /// </summary>
        [Authorize]
        [HttpPost("transaction-values")]
        public Task<IActionResult> TransactionValues(DashboardGetTransactionRequest request) => Reply(_dashboardService.TotalTransactionValues(request));

        [Authorize]
        [HttpPost("transactions-by-month")]
        public Task<IActionResult> TransactionsByMonth() => Reply(_dashboardService.GetTotalTransactionsByMonth());

        [Authorize]
        [HttpPost("app-users-by-country")]
        public Task<IActionResult> AppUsersByCountry() => Reply(_dashboardService.GetAppUsersByCountry());

        [Authorize]
        [HttpPost("currency-wise-values")]
        public Task<IActionResult> CurrencyWiseValues() => Reply(_dashboardService.CurrencyWiseTransactionValues());

        [Authorize]
        [HttpPost("transaction-counts")]
        public Task<IActionResult> TransactionCounts() => Reply(_dashboardService.OverallTransactionCounts());

        /// <summary>
        /// The route transaction-count differs from transaction-counts by one letter; the first
        /// takes a request and calls GetTransactionCount, the second takes nothing and calls
        /// OverallTransactionCounts.
        /// </summary>
        [Authorize]
        [HttpPost("transaction-count")]
        public Task<IActionResult> TransactionCount(DashboardGetTransactionRequest request) => Reply(_dashboardService.GetTransactionCount(request));

        /// <summary>
        /// Likewise transaction-value calls GetTransactionValue, while transaction-values calls
        /// TotalTransactionValues.
        /// </summary>
        [Authorize]
        [HttpPost("transaction-value")]
        public Task<IActionResult> TransactionValue(DashboardGetTransactionRequest request) => Reply(_dashboardService.GetTransactionValue(request));
    }
}
