/*
 * Carries only the numeric Id of the biller record to delete.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class BillerDeleteRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }
    }
}
