/*
 * Carries a mobile registration: names, phone with dial code, uid type and value, email, password,
 * address, city, country, language, images and security question answers. Every field except nic,
 * image2 and image3 is marked required.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class MobileRegisterRequest : BaseRequest
    {
        [Required]
        public string first_name { get; set; }
        [Required]
        public string last_name { get; set; }
        [Required]
        public string dial_code { get; set; }
        [Required]
        public string phone_no { get; set; }
        [Required]
        public string uid_type { get; set; }
        [Required]
        public string uid { get; set; }
        public string nic { get; set; }
        [Required]
        public string email { get; set; }
        [Required]
        public string password { get; set; }
        [Required]
        public string address_line1 { get; set; }
        [Required]
        public string address_line2 { get; set; }
        [Required]
        public string city { get; set; }
        [Required]
        public string country { get; set; }
        [Required]
        public string default_language { get; set; }
        /// <summary>
        /// user_image and image1 are required strings, so empty or whitespace values fail
        /// validation as well as null.
        /// </summary>
        [Required]
        public string user_image { get; set; }
        [Required]
        public string image1 { get; set; }
        public string image2 { get; set; }
        public string image3 { get; set; }

        /// <summary>
        /// Only a null list fails Required; an empty answer list still validates.
        /// </summary>
        [Required]
        public List<SecurityQuestionAnswer> security_questions { get; set; }
    }
}
