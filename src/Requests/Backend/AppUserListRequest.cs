using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class AppUserListRequest : BaseRequest
    {
        /// <summary>
        /// fetchCount is an int, so an omitted value binds as 0 and passes Required.
        /// </summary>
        [Required] public int fetchCount { get; set; }

        // Note: Don't apply max length constraint as encrypted uid length is different
        public string uid { get; set; }

        // Note: Don't apply max length constraint as encrypted countryCode length is different
        public string countryCode { get; set; }
    }
}
