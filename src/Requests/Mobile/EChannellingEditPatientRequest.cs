/*
 * Names a saved patient by id and leaves every other field optional, unlike the save request,
 * where name, mobile_number and uid are required.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class EChannellingEditPatientRequest : BaseRequest
    {
        [Required]
        public long id { get; set; }
        public string title { get; set; }
        public string name { get; set; }
        public string mobile_number { get; set; }
        public string email { get; set; }
        public string uid { get; set; }
    }
}
