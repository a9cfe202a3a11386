/*
 * Checks only that the request carries a valid mobile session, with no role or permission checks.
 * It takes the AuthData from HttpContext.Items and the bearer token from the Authorization header,
 * then asks IMobileAuthService whether they match. A missing AuthData, a false result or any
 * exception sets a 401 JSON result, which stops the request before the action runs.
 */
using System;
using System.Linq;
using System.Net;
using WelreRix.Services.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;


namespace WelreRix.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class MobileAuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            try
            {
                bool isValid = true;
                string error = "";
                // Get Parameters
                var authData = context.HttpContext.Items["AuthData"] as AuthData;
                var token = context.HttpContext.Request.Headers["Authorization"].FirstOrDefault()?.Split(" ").Last();
                // Resolved from the request's service provider; this is a different interface from
                // the IAuthService used by AuthorizeAttribute.
                var authService = context.HttpContext.RequestServices.GetService(typeof(IMobileAuthService)) as IMobileAuthService;
                if (authData != null)
                {
                    // Blocked on synchronously because OnAuthorization cannot be async. A null
                    // token from a missing header is still passed through.
                    var isTokenValid = authService.IsAuthenticated(authData.Id, token).GetAwaiter().GetResult();
                    if (!isTokenValid)
                    {
                        isValid = false;
                        error = "Unauthorized";
                    }
                }
                else
                {
                    isValid = false;
                    error = "Unauthorized";
                }

                if (!isValid)
                {
                    var response = BaseResponse.GenerateResponse(new
                    {
                        error = error == "" ? "Unauthorized" : error
                    }, ResponseCode.UnAuthorized, HttpStatusCode.Unauthorized);

                    context.Result = new JsonResult(response)
                    {
                        StatusCode = 401
                    };
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown; they produce the same generic 401 as a failed token
                // check.
                var response = BaseResponse.GenerateResponse(new
                {
                    error = "Unauthorized"
                }, ResponseCode.UnAuthorized, HttpStatusCode.Unauthorized);

                context.Result = new JsonResult(response)
                {
                    StatusCode = 401
                };
            }
        }
    }
}
