/*
 * Carries the username and password for backend authentication; Required rejects null, empty or
 * whitespace values.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class AuthenticateRequest : BaseRequest
    {
        [Required]
        public string Username { get; set; }
        [Required]
        public string Password { get; set; }
    }
}
