using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;

namespace WelreRix.Controllers
{
    /// <summary>
    /// Every action is a POST of a JSON request that calls one service method and answers its
    /// BaseResponse with the response's own HTTP status.
    /// </summary>
    [ApiController]
    public abstract class WelreRixController : ControllerBase
    {
        /// <summary>
        /// A request with no fields but the caller, for the calls that take a bare BaseRequest.
        /// </summary>
        protected BaseRequest Caller => new() { Auth = HttpContext.Items["AuthData"] as AuthData };

        protected async Task<IActionResult> Reply(Task<BaseResponse> response)
        {
            var result = await response;
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// The body as sent, for the callbacks of the card gateway.
        /// </summary>
        protected async Task<string> BodyText()
        {
            using var reader = new StreamReader(Request.Body);
            return await reader.ReadToEndAsync();
        }
    }

    /// <summary>
    /// The permission that passes every back-office permission check.
    /// </summary>
    public static class Access
    {
        public const string SUPER = "super-permission";
    }
}
