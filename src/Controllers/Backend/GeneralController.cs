/*
 * Holds one general back-office call, a test mail sent through the injected mobile general
 * service.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// General back-office calls.
    /// </summary>
    [Route("api/backend/general")]
    public class GeneralController : WelreRixController
    {
        private readonly IMobileGeneralService _generalService;

        public GeneralController(IMobileGeneralService service)
        {
            _generalService = service;
        }

        /// <summary>
        /// Bare Authorize; SendTestMail gets no arguments, so nothing from the caller reaches it.
        /// </summary>
        [Authorize]
        [HttpPost("test-mail")]
        public Task<IActionResult> TestMail() => Reply(_generalService.SendTestMail());
    }
}
