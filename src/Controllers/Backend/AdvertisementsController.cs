/*
 * Back-office advert endpoints, each a POST that forwards to the injected advertisement service
 * and passes the result to Reply; actions without a request body pass Caller instead, and each
 * action's Authorize lists Access.SUPER with one advertisement permission for view, create, edit
 * or approve.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Adverts.
    /// </summary>
    [Route("api/backend/advertisements")]
    public class AdvertisementsController : WelreRixController
    {
        private readonly IAdvertisementService _advertisementService;

        public AdvertisementsController(IAdvertisementService service)
        {
            _advertisementService = service;
        }

        [Authorize(new[] { Access.SUPER, "advertisement-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_advertisementService.List(Caller));

        /// <summary>
        /// Initial data for the create form sits under the view permission, not create.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "advertisement-view" })]
        [HttpPost("initial-data")]
        public Task<IActionResult> InitialData() => Reply(_advertisementService.GetInitialCreateData(Caller));

        [Authorize(new[] { Access.SUPER, "advertisement-create" })]
        [HttpPost("save")]
        public Task<IActionResult> Save(AdvertisementSaveRequest request) => Reply(_advertisementService.Save(request));

        /// <summary>
        /// Get-for-edit carries the edit permission, like edit itself, so both halves of an edit
        /// share one Authorize list.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "advertisement-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_advertisementService.GetForEdit(request));

        [Authorize(new[] { Access.SUPER, "advertisement-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(AdvertisementEditRequest request) => Reply(_advertisementService.Edit(request));

        /// <summary>
        /// Approval takes the shared ApprovalRequest type.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "advertisement-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_advertisementService.Approval(request));
    }
}
