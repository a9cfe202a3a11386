/*
 * Runs as an ASP.NET Core authorization filter before a controller or action executes. It reads
 * the AuthData placed in HttpContext.Items and checks the bearer token against it through
 * IAuthService. It then applies either a role check or a permission check, depending on which
 * constructor built the attribute. Any failed check, and any exception along the way, ends in the
 * same kind of 401 JSON body built by BaseResponse. When every check passes, context.Result stays
 * unset and the request continues.
 */
using System;
using System.Linq;
using System.Net;
using WelreRix.Services.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WelreRix.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        /// <summary>
        /// Set only by the string[] constructor. A user passes when they hold at least one of these
        /// entries, not all of them.
        /// </summary>
        private string[] Permissions;
        private string Role;

        /// <summary>
        /// With neither Role nor Permissions set, only the token check runs, so any user whose
        /// token is accepted passes.
        /// </summary>
        public AuthorizeAttribute()
        {
        }

        public AuthorizeAttribute(string[] Permissions)
        {
            this.Permissions = Permissions;
        }

        public AuthorizeAttribute(string Role)
        {
            this.Role = Role;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            try
            {
                bool isValid = true;
                string error = "";
                // Get Parameters
                // Kept local, because the framework may reuse this attribute instance across
                // concurrent requests.
                var authData = context.HttpContext.Items["AuthData"] as AuthData;
                // Takes the text after the last space of the first Authorization header. "Bearer
                // abc123" gives "abc123", and a value with no space is used whole. A missing
                // header gives null, which is still passed to IsAuthenticated.
                var token = context.HttpContext.Request.Headers["Authorization"].FirstOrDefault()?.Split(" ").Last();
                var authService = context.HttpContext.RequestServices.GetService(typeof(IAuthService)) as IAuthService;
                if (authData != null)
                {
                    // OnAuthorization is synchronous in IAuthorizationFilter, so the async check
                    // is blocked on here. The role and permission checks run only when it returns
                    // true.
                    var isTokenValid = authService.IsAuthenticated(authData.Id, token).GetAwaiter().GetResult();
                    if (!isTokenValid){
                        isValid = false;
                        error = "Unauthorized";
                    }
                    else if (Role != null){
                        if (!HasRole(authData, Role))
                        {
                            isValid = false;
                            error = "Insufficient Permissions";
                        }
                    }
                    else if (Permissions != null){
                        if (!HasPermissions(authData, Permissions))
                        {
                            isValid = false;
                            error = "Insufficient Permissions";
                        }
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

                    // Assigning Result short-circuits the filter pipeline, so the action never
                    // runs. The body carries "Unauthorized" or "Insufficient Permissions", but the
                    // HTTP status is 401 in both cases.
                    context.Result = new JsonResult(response)
                    {
                        StatusCode = 401
                    };
                }
            }
            catch (Exception e)
            {
                // An exception from the header parsing, the service lookup or the auth call is not
                // rethrown. The caller sees only a generic "Unauthorized" 401.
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

        private bool HasRole(AuthData authData, string _role)
        {
            return authData.Role == _role;
        }

        /// <summary>
        /// Returns true on the first match. For permissions ["a","b"] and a user holding only "b",
        /// the loop passes "a", finds "b" and returns true. An empty array returns false.
        /// </summary>
        private bool HasPermissions(AuthData authData, string[] permissions)
        {
            foreach (var item in permissions)
            {
                if (authData.Permissions.Contains(item))
                    return true;
            }
            return false;
        }
    }
}
