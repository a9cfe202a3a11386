/*
 * Exposes bill payment under api/mobile/billers, with each POST action forwarding to
 * IBillerService through Reply. Every action except callback-3ds carries MobileAuthorize. The pay
 * and pay-3ds actions bind the same MobileBillPaymentRequest and differ only in the service method
 * they call. Callback-3ds receives the raw body under a numeric route id, and saved billers have
 * their own save, saved, update and delete actions.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Bill payments from the app; the card gateway calls callback-3ds.
    /// </summary>
    [Route("api/mobile/billers")]
    public class BillersController : WelreRixController
    {
        private readonly IBillerService _billerService;

        public BillersController(IBillerService service)
        {
            _billerService = service;
        }

        /// <summary>
        /// Actions without a body, like this one, pass Caller instead of a request.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("categories")]
        public Task<IActionResult> Categories() => Reply(_billerService.GetBillCategories(Caller));

        [MobileAuthorize]
        [HttpPost("billers")]
        public Task<IActionResult> Billers(MobileGetBillersRequest request) => Reply(_billerService.GetBillers(request));

        [MobileAuthorize]
        [HttpPost("wallet-balance")]
        public Task<IActionResult> WalletBalance() => Reply(_billerService.GetWalletBalance(Caller));

        [MobileAuthorize]
        [HttpPost("validate-account")]
        public Task<IActionResult> ValidateAccount(MobileBillerAccountValidateRequest request) => Reply(_billerService.ValidateAccount(request));

        [MobileAuthorize]
        [HttpPost("approximates")]
        public Task<IActionResult> Approximates(BillerGetApproximatesRequest request) => Reply(_billerService.GetApproximates(request));

        [MobileAuthorize]
        [HttpPost("pay")]
        public Task<IActionResult> Pay(MobileBillPaymentRequest request) => Reply(_billerService.BillPayment(request));

        [MobileAuthorize]
        [HttpPost("pay-3ds")]
        public Task<IActionResult> Pay3ds(MobileBillPaymentRequest request) => Reply(_billerService.BillPayment3DS(request));

        /// <summary>
        /// The route id binds to a long and BodyText reads the body as text. That await finishes
        /// before PaymentCallback3DS is called, since arguments are evaluated first. Unlike the
        /// rest of the class, no MobileAuthorize is applied.
        /// </summary>
        [HttpPost("callback-3ds/{id}")]
        public async Task<IActionResult> Callback3ds(long id) => await Reply(_billerService.PaymentCallback3DS(id, await BodyText()));

        [MobileAuthorize]
        [HttpPost("final-status")]
        public Task<IActionResult> FinalStatus(GetFinalTransactionStatusRequest request) => Reply(_billerService.GetFinalTransactionStatus(request));

        [MobileAuthorize]
        [HttpPost("save")]
        public Task<IActionResult> Save(BillerSaveRequest request) => Reply(_billerService.SaveBiller(request));

        [MobileAuthorize]
        [HttpPost("saved")]
        public Task<IActionResult> Saved() => Reply(_billerService.SavedBillerList(Caller));

        [MobileAuthorize]
        [HttpPost("update")]
        public Task<IActionResult> Update(BillerUpdateRequest request) => Reply(_billerService.UpdateSavedBillers(request));

        /// <summary>
        /// Deletes through a POST with a BillerDeleteRequest, matching the other saved-biller
        /// actions.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("delete")]
        public Task<IActionResult> Delete(BillerDeleteRequest request) => Reply(_billerService.DeleteBiller(request));
    }
}
