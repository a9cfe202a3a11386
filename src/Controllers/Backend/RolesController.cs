/*
 * Exposes role management under api/backend/roles as POST actions that forward to IRoleService and
 * return through Reply. Each action's Authorize lists Access.SUPER with one of role-view,
 * role-create, role-edit or role-approve, so view, create, edit and approval are listed under
 * separate names. List and initial-data pass Caller; the other actions pass only their posted
 * request.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Roles and their permissions.
    /// </summary>
    [Route("api/backend/roles")]
    public class RolesController : WelreRixController
    {
        private readonly IRoleService _roleService;

        public RolesController(IRoleService service)
        {
            _roleService = service;
        }

        [Authorize(new[] { Access.SUPER, "role-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_roleService.List(Caller));

        [Authorize(new[] { Access.SUPER, "role-view" })]
        [HttpPost("initial-data")]
        public Task<IActionResult> InitialData() => Reply(_roleService.GetRoleCreateInitialData(Caller));

        [Authorize(new[] { Access.SUPER, "role-create" })]
        [HttpPost("create")]
        public Task<IActionResult> Create(RoleCreateRequest request) => Reply(_roleService.Create(request));

        /// <summary>
        /// GetForEdit shares role-edit with Edit, so loading a role for editing has the same
        /// Authorize list as saving it.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "role-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_roleService.GetRoleForEdit(request));

        [Authorize(new[] { Access.SUPER, "role-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(RoleEditRequest request) => Reply(_roleService.Edit(request));

        /// <summary>
        /// Approval is listed under its own role-approve name, apart from role-edit.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "role-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_roleService.Approval(request));
    }
}
