/*
 * Exposes mobile authentication under api/mobile/auth, with each POST action forwarding to
 * IMobileAuthService through Reply. Sign-in carries no attribute, while validate-pin and refresh
 * carry MobileAuthorize.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app's sign-in, PIN check and token refresh.
    /// </summary>
    [Route("api/mobile/auth")]
    public class AuthController : WelreRixController
    {
        private readonly IMobileAuthService _authService;

        public AuthController(IMobileAuthService service)
        {
            _authService = service;
        }

        /// <summary>
        /// Of the three actions here, only sign-in lacks MobileAuthorize; it binds the posted
        /// MobileAuthRequest.
        /// </summary>
        [HttpPost("sign-in")]
        public Task<IActionResult> SignIn(MobileAuthRequest request) => Reply(_authService.Authenticate(request));

        [MobileAuthorize]
        [HttpPost("validate-pin")]
        public Task<IActionResult> ValidatePin(MobileValidatePinRequest request) => Reply(_authService.ValidatePIN(request));

        /// <summary>
        /// Refresh reads no body; Caller is its only input to RefreshJwtToken.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("refresh")]
        public Task<IActionResult> Refresh() => Reply(_authService.RefreshJwtToken(Caller));
    }
}
