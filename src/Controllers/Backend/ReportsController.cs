/*
 * Exposes back-office report endpoints under api/backend/reports. Each is a POST action that hands
 * its work to the injected IReportService and returns the result through Reply. The two generate
 * actions take no body and pass only Caller, while the read actions pass only the posted request.
 * Four actions list Access.SUPER and "settlement-report-view" in Authorize; the activity log uses
 * Authorize with no list.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Settlement and activity reports.
    /// </summary>
    [Route("api/backend/reports")]
    public class ReportsController : WelreRixController
    {
        /// <summary>
        /// Set once by constructor injection and read by every action; it is never reassigned.
        /// </summary>
        private readonly IReportService _reportService;

        public ReportsController(IReportService service)
        {
            _reportService = service;
        }

        /// <summary>
        /// Generation reads no request body, so Caller is the only argument the service gets.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "settlement-report-view" })]
        [HttpPost("ceft-settlement/generate")]
        public Task<IActionResult> CeftSettlementGenerate() => Reply(_reportService.GenerateCEFTSettlementReport(Caller));

        [Authorize(new[] { Access.SUPER, "settlement-report-view" })]
        [HttpPost("instant-ceft-settlement/generate")]
        public Task<IActionResult> InstantCeftSettlementGenerate() => Reply(_reportService.GenerateInstantCEFTSettlementReport(Caller));

        [Authorize(new[] { Access.SUPER, "settlement-report-view" })]
        [HttpPost("ceft-settlement")]
        public Task<IActionResult> CeftSettlement(GetSettlementReportRequest request) => Reply(_reportService.GetSettlementReport(request));

        [Authorize(new[] { Access.SUPER, "settlement-report-view" })]
        [HttpPost("instant-ceft-settlement")]
        public Task<IActionResult> InstantCeftSettlement(GetSettlementReportRequest request) => Reply(_reportService.GetInstantCeftSettlementReport(request));

        /// <summary>
        /// Authorize has no permission list here, unlike the settlement actions above.
        /// </summary>
        [Authorize]
        [HttpPost("activity-log")]
        public Task<IActionResult> ActivityLog(ActivityReportRequest request) => Reply(_reportService.GetActivityLogReport(request));
    }
}
