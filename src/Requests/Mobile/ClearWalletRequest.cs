/*
 * Carries only the required string identifier of the wallet to clear.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class ClearWalletRequest : BaseRequest
    {
        [Required]
        public string WalletId { get; set; }
    }
}
