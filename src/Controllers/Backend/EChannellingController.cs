/*
 * Back-office report of doctor appointment transactions, a single POST that forwards its request
 * to the injected e-channelling service and passes the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Doctor appointments in the back office.
    /// </summary>
    [Route("api/backend/echannelling")]
    public class EChannellingController : WelreRixController
    {
        private readonly IEChannellingService _eChannellingService;

        public EChannellingController(IEChannellingService service)
        {
            _eChannellingService = service;
        }

        /// <summary>
        /// Tagged with the e-channelling report permission beside Access.SUPER.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "echannelling-report-view" })]
        [HttpPost("transactions")]
        public Task<IActionResult> Transactions(EchannellingTransactionsRequest request) => Reply(_eChannellingService.GetEchannellingTransactions(request));
    }
}
