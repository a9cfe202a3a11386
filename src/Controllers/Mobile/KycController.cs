/*
 * Exposes KYC under api/mobile/kyc, with each action carrying MobileAuthorize and forwarding to
 * IKycService through Reply. The create and resubmit actions pass their posted request, while
 * status reads no body and passes Caller to GetUserKycStatus.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app user's KYC.
    /// </summary>
    [Route("api/mobile/kyc")]
    public class KycController : WelreRixController
    {
        private readonly IKycService _kycService;

        public KycController(IKycService service)
        {
            _kycService = service;
        }

        [MobileAuthorize]
        [HttpPost("create")]
        public Task<IActionResult> Create(KycCreateRequest request) => Reply(_kycService.CreateKycRequest(request));

        /// <summary>
        /// Resubmit binds its own KycReSubmitRequest and calls ReSubmitData, apart from the create
        /// path.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("resubmit")]
        public Task<IActionResult> Resubmit(KycReSubmitRequest request) => Reply(_kycService.ReSubmitData(request));

        [MobileAuthorize]
        [HttpPost("status")]
        public Task<IActionResult> Status() => Reply(_kycService.GetUserKycStatus(Caller));
    }
}
