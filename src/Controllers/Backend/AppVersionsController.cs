/*
 * App version endpoints for listing, creating and approving versions, each a POST that forwards to
 * the injected app version service and passes the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// App versions.
    /// </summary>
    [Route("api/backend/app-versions")]
    public class AppVersionsController : WelreRixController
    {
        private readonly IAppVersionService _appVersionService;

        public AppVersionsController(IAppVersionService service)
        {
            _appVersionService = service;
        }

        /// <summary>
        /// List takes no body and passes Caller to the service.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-version-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_appVersionService.List(Caller));

        [Authorize(new[] { Access.SUPER, "app-version-create" })]
        [HttpPost("create")]
        public Task<IActionResult> Create(AppVersionCreateRequest request) => Reply(_appVersionService.Create(request));

        /// <summary>
        /// There is no edit route here; approval follows create directly.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-version-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_appVersionService.Approval(request));
    }
}
