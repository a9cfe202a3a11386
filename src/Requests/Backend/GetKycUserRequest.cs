/*
 * Names one KYC record by its long id; Required accepts 0, since a long is never null.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class GetKycUserRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }
    }
}
