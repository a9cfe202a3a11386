/*
 * Back-office app user endpoints; each POST forwards its request to the injected app user service
 * and passes the result to Reply, with view, edit and approve permissions named beside
 * Access.SUPER.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// The app's users.
    /// </summary>
    [Route("api/backend/app-users")]
    public class AppUsersController : WelreRixController
    {
        private readonly IAppUserService _appUserService;

        public AppUsersController(IAppUserService service)
        {
            _appUserService = service;
        }

        [Authorize(new[] { Access.SUPER, "app-user-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List(AppUserListRequest request) => Reply(_appUserService.List(request));

        /// <summary>
        /// Enable-disable and hold both carry the edit permission.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-edit" })]
        [HttpPost("enable-disable")]
        public Task<IActionResult> EnableDisable(AppUserEnableDisableRequest request) => Reply(_appUserService.EnableDisable(request));

        /// <summary>
        /// Hold and held-users use different request types, AppUserHoldRequest and
        /// GetHoldUserRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-edit" })]
        [HttpPost("hold")]
        public Task<IActionResult> Hold(AppUserHoldRequest request) => Reply(_appUserService.holdAppUser(request));

        /// <summary>
        /// Carries the view permission, the same as list, and calls GETHoldUserList.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-view" })]
        [HttpPost("held-users")]
        public Task<IActionResult> HeldUsers(GetHoldUserRequest request) => Reply(_appUserService.GETHoldUserList(request));

        /// <summary>
        /// Approval uses the shared ApprovalRequest, as the other back-office approval endpoints
        /// do.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_appUserService.Approval(request));
    }
}
