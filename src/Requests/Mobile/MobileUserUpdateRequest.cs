/*
 * Carries profile fields for a user update, together with uid front and back images and security
 * question answers. No field is marked required, so any subset may be sent.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileUserUpdateRequest : BaseRequest
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string dial_code { get; set; }
        public string phone_no { get; set; }
        public string email { get; set; }
        public string address_line1 { get; set; }
        public string address_line2 { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string default_language { get; set; }
        public string user_image { get; set; }
        public string uid_front_img { get; set; }
        public string uid_back_img { get; set; }

        /// <summary>
        /// The answer list may be null, since no attribute is set on it.
        /// </summary>
        public List<SecurityQuestionAnswer> security_questions { get; set; }
    }
}
