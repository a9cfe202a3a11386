/*
 * Exposes api/mobile/reference/banks, which passes Caller to IBankService.GetAllBanks and returns
 * through Reply. It reads no body and carries no MobileAuthorize.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Banks for the app.
    /// </summary>
    [Route("api/mobile/reference")]
    public class ReferenceController : WelreRixController
    {
        private readonly IBankService _bankService;

        public ReferenceController(IBankService service)
        {
            _bankService = service;
        }

        [HttpPost("banks")]
        public Task<IActionResult> Banks() => Reply(_bankService.GetAllBanks(Caller));
    }
}
