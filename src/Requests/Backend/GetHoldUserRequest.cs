/*
 * Hold-user list query with a required fetchCount and with uid and countryCode allowed to be null.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class GetHoldUserRequest : BaseRequest
    {
        [Required]
        public int fetchCount { get; set; }
        public string uid { get; set; }
        public string countryCode { get; set; }

    }
}
