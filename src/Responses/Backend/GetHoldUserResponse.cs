/*
 * Builds the back-office list of users on hold, turning each MobileUser into a flat display
 * record, replacing the country code with a country name where one is found, and sending the rows
 * together with column definitions. The fields list describes the table columns, and each dataKey
 * names a CustomAppUser property. The constructor does all the work in one pass and hands the
 * result to GenerateResponseInt from BaseResponse.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System;
using System.Collections.Generic;
using System.Net;

namespace WelreRix.Responses.Backend
{
    public class GetHoldUserResponse : BaseResponse
    {
        /// <summary>
        /// Column definitions for the report table, in display order. Each dataKey must match a
        /// CustomAppUser property name for the column to find its value. The "Last Login At" column
        /// reads updated_at.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>{
            new ReportItem { header = "ID", type = ReportItemTypes.STRING, dataKey   = "id" },
            new ReportItem { header = "First Name", type = ReportItemTypes.STRING, dataKey   = "firstName" },
            new ReportItem { header = "Last Name", type = ReportItemTypes.STRING, dataKey   = "lastName" },
            new ReportItem { header = "UID Type", type = ReportItemTypes.STRING, dataKey   = "uidType" },
            new ReportItem { header = "UID", type = ReportItemTypes.STRING, dataKey   = "uid" },
            new ReportItem { header = "Contact Number", type = ReportItemTypes.STRING, dataKey   = "contact" },
            new ReportItem { header = "Email", type = ReportItemTypes.STRING, dataKey   = "email" },
            new ReportItem { header = "Country", type = ReportItemTypes.STRING, dataKey   = "country" },
            new ReportItem { header = "Status", type = ReportItemTypes.STRING, dataKey   = "status" },
	        new ReportItem { header = "App User Status", type = ReportItemTypes.STRING, dataKey   = "app_user_status" },
	        new ReportItem { header = "Hold Description", type = ReportItemTypes.STRING, dataKey   = "user_hold_reason" },
            new ReportItem { header = "Last Login At", type = ReportItemTypes.STRING, dataKey   = "updated_at" },
            new ReportItem { header = "Registered At", type = ReportItemTypes.STRING, dataKey   = "created_at" }
        };

        private List<Country> countries = new List<Country>();

        public GetHoldUserResponse(List<MobileUser> mobileusers, List<Country> countries, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            
            // One output row per input user, kept in the input order.
            var users = new List<CustomAppUser>();

            foreach (var user in mobileusers)
            {
                var customUser = new CustomAppUser 
                {
                    id = user.id,
                    firstName = user.first_name,
                    lastName = user.last_name,
                    uidType = user.uid_type,
                    uid = user.uid,
                    email = user.email,
                    contact = user.dial_code + user.phone_no,
                    image1 = user.image1,
                    image2 = user.image2,
                    image3 = user.image3,
                    selfie = user.user_image,
                    created_at = user.created_at,
                    updated_at = user.updated_at,
                    status = user.disabled == 1 ? "Inactive" : "Active",
                    locked = user.locked,
                    hold = user.hold,
                    app_user_status = user.hold == 1 ? "Hold" : "Unhold", 
                    user_hold_reason = user.hold_description
                };

                // The raw code stays as the fallback, so a user whose code has no matching entry
                // still shows the code itself.
                var country = user.country;
                // Linear search, run once per user, and the first entry with an equal code wins.
                // For example, code "LK" matching an entry named "Sri Lanka" sets country to "Sri
                // Lanka".
                foreach (var c in countries)
                {
                    if (c.code == country)
                    {
                        country = c.name;
                        break;
                    }
                }

                customUser.country = country;

                users.Add(customUser);
            }

            // Rows, columns and the full countries argument go out under the keys users, fields
            // and countries.
            var loggin = new { users = users, fields = fields, countries = countries };

            GenerateResponseInt(loggin, responseCode, statusCode);
        }

        /// <summary>
        /// Row shape for the response. The image fields, selfie, locked and hold are sent with each
        /// row but have no column in fields.
        /// </summary>
        private class CustomAppUser
        {
            public long id { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            public string uidType { get; set; }
            public string uid { get; set; }
            public string contact { get; set; }
            public string email { get; set; }
            public string country { get; set; }
            public string image1 { get; set; }
            public string image2 { get; set; }
            public string image3 { get; set; }
            public string selfie { get; set; }
            public string status { get; set; }
            public string app_user_status { get; set; }
            public string user_hold_reason { get; set; }
            public int locked { get; set; }
            public int hold { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }
    }
}
