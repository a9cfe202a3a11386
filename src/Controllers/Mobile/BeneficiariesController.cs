/*
 * Exposes create, edit, delete and list for beneficiaries under api/mobile/beneficiaries. Every
 * action carries MobileAuthorize and forwards to IBeneficiaryService through Reply. The three
 * changing actions pass only their posted request, while list reads no body and passes Caller.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app user's beneficiaries.
    /// </summary>
    [Route("api/mobile/beneficiaries")]
    public class BeneficiariesController : WelreRixController
    {
        private readonly IBeneficiaryService _beneficiaryService;

        public BeneficiariesController(IBeneficiaryService service)
        {
            _beneficiaryService = service;
        }

        [MobileAuthorize]
        [HttpPost("create")]
        public Task<IActionResult> Create(BeneficiaryCreateRequest request) => Reply(_beneficiaryService.Create(request));

        [MobileAuthorize]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(BeneficiaryEditRequest request) => Reply(_beneficiaryService.Edit(request));

        /// <summary>
        /// Delete is a POST with a BeneficiaryDeleteRequest body, like every action here, not an
        /// HTTP DELETE.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("delete")]
        public Task<IActionResult> Delete(BeneficiaryDeleteRequest request) => Reply(_beneficiaryService.Delete(request));

        [MobileAuthorize]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_beneficiaryService.List(Caller));
    }
}
