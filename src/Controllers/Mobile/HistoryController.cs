/*
 * Exposes transaction history under api/mobile/history through two MobileAuthorize POST actions,
 * ceft and other. Both bind the same MobileGetTranHistoryRequest and call CEFTHistory or
 * OtherHistory on ITranHistoryService, returning through Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app user's transaction history.
    /// </summary>
    [Route("api/mobile/history")]
    public class HistoryController : WelreRixController
    {
        private readonly ITranHistoryService _historyService;

        public HistoryController(ITranHistoryService service)
        {
            _historyService = service;
        }

        [MobileAuthorize]
        [HttpPost("ceft")]
        public Task<IActionResult> Ceft(MobileGetTranHistoryRequest request) => Reply(_historyService.CEFTHistory(request));

        [MobileAuthorize]
        [HttpPost("other")]
        public Task<IActionResult> Other(MobileGetTranHistoryRequest request) => Reply(_historyService.OtherHistory(request));
    }
}
