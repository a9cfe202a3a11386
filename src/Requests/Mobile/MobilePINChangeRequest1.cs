/*
 * Carries an email, a new password and the security question answers, all required, for a PIN
 * change; an empty answer list still passes Required.
 */
using ApplicationCore.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using WelreRix.Data;


namespace WelreRix.Requests.Mobile
{
    public class MobilePINChangeRequest1 : BaseRequest
    {
        [Required]
        public string email { get; set; }
        [Required]
        public string new_password { get; set; }
        [Required]
        public List<SecurityQuestionAnswer> security_questions { get; set; }
    }
}
