/*
 * Bank endpoints for list, create, edit and approval; each POST forwards to the injected bank
 * service and passes the result to Reply, with a bank permission named beside Access.SUPER.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Banks.
    /// </summary>
    [Route("api/backend/banks")]
    public class BanksController : WelreRixController
    {
        private readonly IBankService _bankService;

        public BanksController(IBankService service)
        {
            _bankService = service;
        }

        /// <summary>
        /// List has no body and passes Caller.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "bank-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_bankService.List(Caller));

        /// <summary>
        /// Create and edit take separate request types, BankCreateRequest and BankEditRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "bank-create" })]
        [HttpPost("create")]
        public Task<IActionResult> Create(BankCreateRequest request) => Reply(_bankService.Create(request));

        /// <summary>
        /// Get-for-edit shares the edit permission with edit.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "bank-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_bankService.GetForEdit(request));

        [Authorize(new[] { Access.SUPER, "bank-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(BankEditRequest request) => Reply(_bankService.Edit(request));

        /// <summary>
        /// Approval uses the shared ApprovalRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "bank-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_bankService.Approval(request));
    }
}
