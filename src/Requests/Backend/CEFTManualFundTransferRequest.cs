/*
 * Carries only trace, which Required rejects when null or empty.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class CEFTManualFundTransferRequest : BaseRequest
    {
        [Required ]
        public string trace { get; set; }

    }
}
