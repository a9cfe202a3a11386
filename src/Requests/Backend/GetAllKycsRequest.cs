/*
 * KYC list query with optional UID and KycStatus; FetchCount is Required, though any int passes, 0
 * included.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class GetAllKycsRequest : BaseRequest
    {
        public string UID { get; set; }
        public string KycStatus { get; set; }

        [Required]
        public int FetchCount { get; set; }

    }
}
