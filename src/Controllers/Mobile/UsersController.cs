/*
 * Exposes registration and PIN change under api/mobile/users, forwarding each POST action to
 * IMobileUserService through Reply with only the posted request. Only pin-change2 carries
 * MobileAuthorize; check-unique-fields, check-status, register, pin-change/initial-data,
 * pin-change1 and pin-change3 carry none.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Registration and PIN changes.
    /// </summary>
    [Route("api/mobile/users")]
    public class UsersController : WelreRixController
    {
        private readonly IMobileUserService _userService;

        public UsersController(IMobileUserService service)
        {
            _userService = service;
        }

        [HttpPost("check-unique-fields")]
        public Task<IActionResult> CheckUniqueFields(MobileCheckUniqueFieldsRequest request) => Reply(_userService.CheckUniqueFields(request));

        [HttpPost("check-status")]
        public Task<IActionResult> CheckStatus(MobileCheckUserStatusRequest request) => Reply(_userService.CheckUserStatus(request));

        [HttpPost("register")]
        public Task<IActionResult> Register(MobileRegisterRequest request) => Reply(_userService.Register(request));

        [HttpPost("pin-change/initial-data")]
        public Task<IActionResult> PinChangeInitialData(MobileInitialPINChangeRequest request) => Reply(_userService.InitialPINChangeData(request));

        [HttpPost("pin-change1")]
        public Task<IActionResult> PinChange1(MobilePINChangeRequest1 request) => Reply(_userService.PINChange1(request));

        /// <summary>
        /// This is the one action in this class with MobileAuthorize, placed between pin-change1
        /// and pin-change3, which have none; changing the attribute here affects only this step.
        /// </summary>
        [MobileAuthorize]
        [HttpPost("pin-change2")]
        public Task<IActionResult> PinChange2(MobilePINChangeRequest2 request) => Reply(_userService.PINChange2(request));

        [HttpPost("pin-change3")]
        public Task<IActionResult> PinChange3(MobilePINChangeRequest3 request) => Reply(_userService.PINChange3(request));
    }
}
