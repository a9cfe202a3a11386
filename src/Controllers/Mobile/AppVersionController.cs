/*
 * Exposes api/mobile/app-version/check, which forwards the posted MobileVersionCheckRequest to
 * IAppVersionService.CheckVersion and wraps the result with Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app's version check.
    /// </summary>
    [Route("api/mobile/app-version")]
    public class AppVersionController : WelreRixController
    {
        private readonly IAppVersionService _appVersionService;

        public AppVersionController(IAppVersionService service)
        {
            _appVersionService = service;
        }

        /// <summary>
        /// Carries no MobileAuthorize attribute, so it is routed like the other pre-sign-in
        /// actions.
        /// </summary>
        [HttpPost("check")]
        public Task<IActionResult> Check(MobileVersionCheckRequest request) => Reply(_appVersionService.CheckVersion(request));
    }
}
