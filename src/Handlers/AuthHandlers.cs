using ApplicationCore.Common;
using ApplicationCore.Common.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WelreRix.Handlers
{
    /// <summary>
    /// Reads the token of the Authorization header (its last space-separated part, as the
    /// authorize filters do) and, when it is signed with SecretKey and still valid, puts its
    /// AuthData into HttpContext.Items["AuthData"]. A refresh call takes an expired token until its
    /// refresh time.
    /// </summary>
    public class JwtMiddleware
    {
        private readonly RequestDelegate _next;

        public JwtMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext context)
        {
            var token = context.Request.Headers["Authorization"].FirstOrDefault()?.Split(" ").Last();
            if (!string.IsNullOrEmpty(token))
                context.Items["AuthData"] = JwtUtils.ValidateJwtToken(token, AppSettings.SecretKey, context.Request.Path.Value?.EndsWith("/refresh") == true);
            return _next(context);
        }
    }

    /// <summary>
    /// Fills the Auth of every request an action takes from HttpContext.Items["AuthData"], so the
    /// caller's identity never comes from the client's JSON.
    /// </summary>
    public class AuthDataFilter : IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            foreach (var request in context.ActionArguments.Values.OfType<BaseRequest>())
                request.Auth = context.HttpContext.Items["AuthData"] as AuthData;
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
