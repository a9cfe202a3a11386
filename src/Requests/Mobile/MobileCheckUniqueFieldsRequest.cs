/*
 * Carries a required uid_type plus optional uid, nic, dial code, email and phone values to be
 * checked for uniqueness.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Mobile
{
    public class MobileCheckUniqueFieldsRequest : BaseRequest
    {
        [Required]
        public string uid_type { get; set; }
        public string uid { get; set; }
        public string nic { get; set; }

        public string dial_code { get; set; }
        public string email { get; set; }
        public string phone_no { get; set; }
        /// <summary>
        /// is_editing and user_id are false and 0 when omitted.
        /// </summary>
        public bool is_editing { get; set; }
        public long user_id { get; set; }
    
    }
}
