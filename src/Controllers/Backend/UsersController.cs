/*
 * Exposes back-office user management under api/backend/users as POST actions that forward to
 * IUserService and return through Reply. List and initial-data take no body and pass Caller; the
 * other actions pass only their posted request. Most actions list Access.SUPER with a user-*
 * permission name in Authorize, while change-password uses Authorize with no list.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Back-office users.
    /// </summary>
    [Route("api/backend/users")]
    public class UsersController : WelreRixController
    {
        private readonly IUserService _userService;

        public UsersController(IUserService service)
        {
            _userService = service;
        }

        [Authorize(new[] { Access.SUPER, "user-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_userService.List(Caller));

        [Authorize(new[] { Access.SUPER, "user-view" })]
        [HttpPost("initial-data")]
        public Task<IActionResult> InitialData() => Reply(_userService.GetUserCreateInitialData(Caller));

        [Authorize(new[] { Access.SUPER, "user-create" })]
        [HttpPost("create")]
        public Task<IActionResult> Create(UserCreateRequest request) => Reply(_userService.Create(request));

        [Authorize(new[] { Access.SUPER, "user-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_userService.GetUserForEdit(request));

        [Authorize(new[] { Access.SUPER, "user-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(UserEditRequest request) => Reply(_userService.Edit(request));

        [Authorize(new[] { Access.SUPER, "user-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_userService.Approval(request));

        /// <summary>
        /// Authorize has no permission list here, unlike every other action in this class, and only
        /// the request is passed, not Caller.
        /// </summary>
        [Authorize]
        [HttpPost("change-password")]
        public Task<IActionResult> ChangePassword(UserChangePasswordRequest request) => Reply(_userService.ChangePassword(request));

        /// <summary>
        /// Reset is listed under user-password-reset, apart from user-edit, and binds its own
        /// UserResetPasswordRequest rather than the change-password request.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "user-password-reset" })]
        [HttpPost("reset-password")]
        public Task<IActionResult> ResetPassword(UserResetPasswordRequest request) => Reply(_userService.ResetPassword(request));
    }
}
