/*
 * Exposes bank transfers under api/mobile/ceft, forwarding each POST action to ICeftService
 * through Reply. All actions carry MobileAuthorize except callback-3ds. The transfer and
 * transfer-3ds actions bind the same MobileCEFTPaymentRequest but call different service methods,
 * while final-status, request-refund and change-beneficiary each bind their own request type.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Bank transfers (CEFT) from the app; the card gateway calls callback-3ds.
    /// </summary>
    [Route("api/mobile/ceft")]
    public class CeftController : WelreRixController
    {
        private readonly ICeftService _ceftService;

        public CeftController(ICeftService service)
        {
            _ceftService = service;
        }

        [MobileAuthorize]
        [HttpPost("approximates")]
        public Task<IActionResult> Approximates(CeftGetApproximatesRequest request) => Reply(_ceftService.GetApproximates(request));

        [MobileAuthorize]
        [HttpPost("transfer")]
        public Task<IActionResult> Transfer(MobileCEFTPaymentRequest request) => Reply(_ceftService.CEFTFundTransfer(request));

        [MobileAuthorize]
        [HttpPost("transfer-3ds")]
        public Task<IActionResult> Transfer3ds(MobileCEFTPaymentRequest request) => Reply(_ceftService.CEFTFundTransfer3DS(request));

        /// <summary>
        /// Same shape as the other payment callbacks: the route id binds as a long, the body is
        /// read as text before PaymentCallback3DS is called, and no MobileAuthorize is applied.
        /// </summary>
        [HttpPost("callback-3ds/{id}")]
        public async Task<IActionResult> Callback3ds(long id) => await Reply(_ceftService.PaymentCallback3DS(id, await BodyText()));

        [MobileAuthorize]
        [HttpPost("final-status")]
        public Task<IActionResult> FinalStatus(GetFinalTransactionStatusRequest request) => Reply(_ceftService.GetFinalTransactionStatus(request));

        /// <summary>
        /// RequestRefund and ChangeBeneficiary pass only their posted request; none of this class's
        /// actions passes Caller.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("request-refund")]
        public Task<IActionResult> RequestRefund(CeftRequestForRefundRequest request) => Reply(_ceftService.RequestRefund(request));

        [MobileAuthorize]
        [HttpPost("change-beneficiary")]
        public Task<IActionResult> ChangeBeneficiary(CeftChangeBeneficiaryRequest request) => Reply(_ceftService.ChangeBeneficiary(request));
    }
}
