/*
 * Back-office CEFT transfer reports and actions: two transaction reports, a manual fund transfer,
 * and hold, void and refund, each a POST forwarding to the injected CEFT service and passing the
 * result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Bank transfers (CEFT) in the back office.
    /// </summary>
    [Route("api/backend/ceft")]
    public class CeftController : WelreRixController
    {
        private readonly ICeftService _ceftService;

        public CeftController(ICeftService service)
        {
            _ceftService = service;
        }

        /// <summary>
        /// Both report routes share the send-money report permission but take different request
        /// types and call different service methods.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "send-money-report-view" })]
        [HttpPost("transactions")]
        public Task<IActionResult> Transactions(GetCeftTransactionsRequest request) => Reply(_ceftService.GetCEFTTransactions(request));

        [Authorize(new[] { Access.SUPER, "send-money-report-view" })]
        [HttpPost("ceft-transactions")]
        public Task<IActionResult> CeftTransactions(CEFTTransactionRequest request) => Reply(_ceftService.CEFTTransactions(request));

        /// <summary>
        /// Manual fund transfer is tagged transaction-retry and calls MakeFundTransfer.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "transaction-retry" })]
        [HttpPost("manual-fund-transfer")]
        public Task<IActionResult> ManualFundTransfer(CEFTManualFundTransferRequest request) => Reply(_ceftService.MakeFundTransfer(request));

        /// <summary>
        /// Hold, void and refund all share the transaction-refund permission.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "transaction-refund" })]
        [HttpPost("hold")]
        public Task<IActionResult> Hold(CeftHoldTransactionRequest request) => Reply(_ceftService.HoldTransaction(request));

        /// <summary>
        /// Void and refund take the same CeftTransactionRefundRequest type but call VoidTransaction
        /// and RefundTransaction respectively.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "transaction-refund" })]
        [HttpPost("void")]
        public Task<IActionResult> Void(CeftTransactionRefundRequest request) => Reply(_ceftService.VoidTransaction(request));

        [Authorize(new[] { Access.SUPER, "transaction-refund" })]
        [HttpPost("refund")]
        public Task<IActionResult> Refund(CeftTransactionRefundRequest request) => Reply(_ceftService.RefundTransaction(request));
    }
}
