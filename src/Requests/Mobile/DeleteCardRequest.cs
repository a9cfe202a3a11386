/*
 * Carries only the required string identifier of the card to delete.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class DeleteCardRequest : BaseRequest
    {
        [Required]
        public string CardId { get; set; }
    }
}
