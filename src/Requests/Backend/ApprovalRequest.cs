/*
 * Records an action taken, at most 30 characters long, against the change request named by
 * changeRequestId.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class ApprovalRequest : BaseRequest
    {
        [Required]
        [MaxLength(30)]
        public string actionTaken { get; set; }
        [Required]
        public long changeRequestId { get; set; }
    }
}
