/*
 * KYC review endpoints: a list and a status update, each a POST forwarding to the injected KYC
 * service and passing the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// KYC review.
    /// </summary>
    [Route("api/backend/kyc")]
    public class KycController : WelreRixController
    {
        private readonly IKycService _kycService;

        public KycController(IKycService service)
        {
            _kycService = service;
        }

        [Authorize(new[] { Access.SUPER, "kyc-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List(GetAllKycsRequest request) => Reply(_kycService.GetAllKycs(request));

        /// <summary>
        /// The status update names both the edit and the approve permission beside Access.SUPER.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "kyc-edit", "kyc-approve" })]
        [HttpPost("update-status")]
        public Task<IActionResult> UpdateStatus(UpdateKycStatusRequest request) => Reply(_kycService.UpdateKycStatus(request));
    }
}
