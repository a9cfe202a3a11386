/*
 * Back-office sign-in and token refresh, both forwarding to the injected auth service and passing
 * its result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Back-office sign-in and token refresh.
    /// </summary>
    [Route("api/backend/auth")]
    public class AuthController : WelreRixController
    {
        private readonly IAuthService _authService;

        public AuthController(IAuthService service)
        {
            _authService = service;
        }

        /// <summary>
        /// Carries no Authorize attribute, unlike refresh.
        /// </summary>
        [HttpPost("sign-in")]
        public Task<IActionResult> SignIn(AuthenticateRequest request) => Reply(_authService.Authenticate(request));

        /// <summary>
        /// Refresh takes no body; the service gets Caller.
        /// </summary>
        [Authorize]
        [HttpPost("refresh")]
        public Task<IActionResult> Refresh() => Reply(_authService.RefreshJwtToken(Caller));
    }
}
