/*
 * Branch endpoints for list, create, edit and approval, forwarding each POST to the injected
 * branch service and passing the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Branches.
    /// </summary>
    [Route("api/backend/branches")]
    public class BranchesController : WelreRixController
    {
        private readonly IBranchService _branchService;

        public BranchesController(IBranchService service)
        {
            _branchService = service;
        }

        /// <summary>
        /// Every action in this controller has a bare Authorize with no permission names, unlike
        /// the advert or bank controllers.
        /// </summary>
        [Authorize]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_branchService.List(Caller));

        [Authorize]
        [HttpPost("create")]
        public Task<IActionResult> Create(BranchCreateRequest request) => Reply(_branchService.Create(request));

        /// <summary>
        /// Calls GetBranchForEdit, a differently named method from the GetForEdit used by the other
        /// services.
        /// </summary>
        [Authorize]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_branchService.GetBranchForEdit(request));

        [Authorize]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(BranchEditRequest request) => Reply(_branchService.Edit(request));

        [Authorize]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_branchService.Approval(request));
    }
}
