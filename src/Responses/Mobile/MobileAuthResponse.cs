/*
 * Builds the login reply for a mobile app user. The body holds the token plus a chosen set of
 * profile fields, some of them renamed on the way out.
 */
using WelreRix.Models.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System;

namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// Mobile Auth Response
    /// </summary>
    internal class MobileAuthResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <param name="responseCode"></param>
        /// <param name="status"></param>
        public MobileAuthResponse(MobileUser user, String token, ResponseCode responseCode, System.Net.HttpStatusCode status)
        {
            // Both uid and nic_id carry user.uid, while nic carries user.nic. address_line1 and
            // address_line2 go out as line1 and line2, and user_image goes out as selfie. Fields
            // not listed here, such as wallet_id or the disabled and hold flags, are not sent.
            var data = new
            {
                first_name = user.first_name,
                last_name = user.last_name,
                email = user.email,
                nic = user.nic,
                dial_code = user.dial_code,
                phone_no = user.phone_no,
                uid_type = user.uid_type,
                uid = user.uid,
                nic_id = user.uid,
                line1 = user.address_line1,
                line2 = user.address_line2,
                city = user.city,
                country = user.country,
                default_language = user.default_language,
                image1 = user.image1,
                image2 = user.image2,
                image3 = user.image3,
                selfie = user.user_image,
                token = token,
            };
            base.GenerateResponseInt(data, responseCode, status);
        }
    }
}
