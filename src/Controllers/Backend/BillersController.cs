/*
 * Back-office view of bill payment transactions, forwarding one POST to the injected biller
 * service and passing the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Bill payments in the back office.
    /// </summary>
    [Route("api/backend/billers")]
    public class BillersController : WelreRixController
    {
        private readonly IBillerService _billerService;

        public BillersController(IBillerService service)
        {
            _billerService = service;
        }

        /// <summary>
        /// The request type comes from the Mobile requests namespace, and the permission is the
        /// bill payment report one.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "bill-payment-report-view" })]
        [HttpPost("transactions")]
        public Task<IActionResult> Transactions(BillerGetTransactionsRequest request) => Reply(_billerService.GetBillerTransactions(request));
    }
}
