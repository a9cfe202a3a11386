/*
 * Builds the login reply for a back-office user. The body holds the token plus only email, name,
 * username and resetpw, so no other User field reaches the client.
 */
using System;
using WelreRix.Models.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// Authenticate Response
    /// </summary>
    internal class AuthenticateResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <param name="responseCode"></param>
        /// <param name="status"></param>
        public AuthenticateResponse(User user, String token, ResponseCode responseCode, System.Net.HttpStatusCode status)
        {
            // user must not be null, since its members are read directly. The token is passed
            // through as given.
            var data = new
            {
                email = user.email,
                name = user.name,
                username = user.username,
                resetpw = user.resetpw,
                token = token,
            };
            base.GenerateResponseInt(data, responseCode, status);
        }
    }
}
