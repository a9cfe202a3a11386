/*
 * Sets a provider's disable state by id; an omitted Disable is indistinguishable from false.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class IPGProviderEnableDisableRequest : BaseRequest
    {
        [Required]
        public long Id { get; set; }
        [Required]
        public bool Disable { get; set; }
    }
}
