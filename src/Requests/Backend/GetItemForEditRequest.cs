/*
 * Carries the id of a record to edit; Required passes for any long, 0 included.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class GetItemForEditRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }
    }
}
