/*
 * Builds the app user list body. Mobile users become flat CustomAppUser rows with text status
 * labels, a joined contact number and country names, and these rows are sent with the column
 * definitions, the country list and the pending change requests. Each request's JSON snapshots are
 * deserialized into MobileUser objects and rebuilt by GetRecord as labelled DataProperty sets.
 * GetRecord resolves country names through _dbcountries, so the constructor must store the country
 * list before it processes any change request.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models.Mobile;
using Microsoft.AspNetCore.Http;
using Thyaga;
using WelreRix.Data;
using System.Linq;
using WelreRix.Models.Backend;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// AppUser List Response
    /// </summary>
    public class AppUserListResponse : BaseResponse
    {
        /// <summary>
        /// List of Report items
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>() {
            new ReportItem(){header = "ID", dataKey = "id", type = ReportItemTypes.STRING },
            new ReportItem(){header = "First Name", dataKey = "firstName", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Last Name", dataKey = "lastName", type = ReportItemTypes.STRING },
            new ReportItem(){header = "UID Type", dataKey = "uidType", type = ReportItemTypes.STRING },
            new ReportItem(){header = "UID", dataKey = "uid", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Contact Number", dataKey = "contact", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Email", dataKey = "email", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Country", dataKey = "country", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Status", dataKey = "status", type = ReportItemTypes.STRING },
            new ReportItem(){header = "App User Status", dataKey = "app_user_status", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Wallet ID", dataKey = "wallet_id", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Hold User Description", dataKey = "user_hold_reason", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Last Login At", dataKey = "updated_at", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Registered At", dataKey = "created_at", type = ReportItemTypes.STRING }
        };

        /// <summary>
        /// list of countries
        /// </summary>
        private List<Country> _dbcountries;

        /// <summary>
        /// App User List Response
        /// </summary>
        /// <param name="mobileusers"></param>
        /// <param name="changeRequests"></param>
        /// <param name="countries"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public AppUserListResponse(List<MobileUser> mobileusers, List<WelreRix.Models.Backend.ChangeRequest> changeRequests, List<Country> countries, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
            // PendingRecord here resolves to the private nested class below, not
            // WelreRix.Data.PendingRecord, because a nested type hides a type brought in by a
            // using directive.
            List<PendingRecord> pendingRecords = new List<PendingRecord>();
            List<CustomAppUser> _datarecords = new List<CustomAppUser>();
            // This must come before the change request loop. GetRecord reads _dbcountries, and
            // without this assignment the field would still be null there and the Where call would
            // throw.
            _dbcountries = countries;
            foreach (var change in changeRequests)
            {
                var pendingRecord = new PendingRecord();
                pendingRecord.type = change.type;
                pendingRecord.changeRequestId = change.id;
                pendingRecord.pendingAction = change.pending_action;
                pendingRecord.requestedBy = change.requested_by;
                pendingRecord.requestedTime = change.updated_at;
                // Each snapshot is parsed only when its string is neither null nor empty;
                // otherwise the matching property is left unassigned. Malformed JSON makes
                // DeserializeObject throw and aborts the constructor.
                if ((change.original_record != "") && (change.original_record != null))
                {
                    MobileUser orignalMobileUser = JsonConvert.DeserializeObject<MobileUser>(change.original_record);
                    pendingRecord.originalRecord = GetRecord(orignalMobileUser);
                }
                if ((change.new_record != "") && (change.new_record != null))
                {
                    MobileUser newMobileUser = JsonConvert.DeserializeObject<MobileUser>(change.new_record);
                    pendingRecord.newRecord = GetRecord(newMobileUser);
                }
                pendingRecords.Add(pendingRecord);
            }

            // Each user yields one row, in input order. The country lookup scans the whole list
            // for every user, so the cost grows with users times countries.
            foreach (MobileUser mobileUser in mobileusers)
            {
                CustomAppUser tmp = new CustomAppUser();
                tmp.id = mobileUser.id;
                tmp.firstName = mobileUser.first_name;
                tmp.lastName = mobileUser.last_name;
                tmp.uidType = mobileUser.uid_type;
                tmp.uid = mobileUser.uid;
                tmp.email = mobileUser.email;
                // The contact is the dial code and number joined with no separator, so "+1" and
                // "5550100" give "+15550100". A null part counts as empty in C# string
                // concatenation.
                tmp.contact = mobileUser.dial_code + mobileUser.phone_no;
                tmp.image1 = mobileUser.image1;
                tmp.image2 = mobileUser.image2;
                tmp.image3 = mobileUser.image3;
                tmp.selfie = mobileUser.user_image;
                tmp.wallet_id = mobileUser.wallet_id;
                tmp.created_at = mobileUser.created_at;
                tmp.updated_at = mobileUser.updated_at;
                // disabled 1 reads "Inactive", and any other value reads "Active".
                tmp.status = (mobileUser.disabled == 1 ? "Inactive" : "Active");
                tmp.locked = mobileUser.locked;
                tmp.hold = mobileUser.hold;
                // hold 1 reads "Hold", and any other value reads "Unhold". The raw hold and locked
                // numbers are also kept in the row.
                tmp.app_user_status = (mobileUser.hold == 1 ? "Hold" : "Unhold");
                tmp.user_hold_reason = mobileUser.hold_description;

                #region :: Get Country from the country code ::
                // The lookup starts from the stored country code, so an unmatched code stays
                // visible: with code "XX" and no country having that code, the row shows "XX".
                string countryName = mobileUser.country;

                foreach (Country country in countries)
                {
                    // The first country whose code matches wins, and the loop stops there.
                    if (country.code == countryName)
                    {
                        countryName = country.name;
                        break;
                    }
                }

                tmp.country = countryName;
                #endregion

                _datarecords.Add(tmp);
            }

            // Unlike the other list responses, records here carries the flattened rows, not the
            // original MobileUser objects. countries is passed through as given.
            var responsedata = new { records = _datarecords, fields = fields, countries = countries, pendingRecords = pendingRecords };
            base.GenerateResponseInt(responsedata, responseCode, statusCode);
        }


        /// <summary>
        /// Returns an CustomAppUserCR copy of the origianl MobileUser With Propterites
        /// </summary>
        /// <param name="mobileUser"></param>
        /// <returns>CustomAppUserCR</returns>
        private CustomAppUserCR GetRecord(MobileUser mobileUser)
        {
            // Builds the labelled before or after view of one user for a change request. It uses
            // the same headers as the report columns but only eleven fields, without the wallet,
            // images or dates.
            CustomAppUserCR customAppUser = new CustomAppUserCR()
            {
                id = new DataProperty() { header = "ID", type = CRPropertyTypes.STRING, value = mobileUser.id },
                uidType = new DataProperty() { header = "UID Type", type = CRPropertyTypes.STRING, value = mobileUser.uid_type },
                uid = new DataProperty() { header = "UID", type = CRPropertyTypes.STRING, value = mobileUser.uid },
                firstName = new DataProperty() { header = "First Name", type = CRPropertyTypes.STRING, value = mobileUser.first_name },
                lastName = new DataProperty() { header = "Last Name", type = CRPropertyTypes.STRING, value = mobileUser.last_name },
                email = new DataProperty() { header = "Email", type = CRPropertyTypes.STRING, value = mobileUser.email },
                contact = new DataProperty() { header = "Contact Number", type = CRPropertyTypes.STRING, value = mobileUser.dial_code + mobileUser.phone_no }
            };
            // These labels test for 0 instead of 1. Both tests agree with the row labels for 0 and
            // 1, but a value of 2 reads "Active" in a row and "Inactive" here, and likewise
            // "Unhold" in a row and "Hold" here.
            customAppUser.status = new DataProperty() { header = "Status", type = CRPropertyTypes.STRING, value = ((mobileUser.disabled == 0) ? "Active" : "Inactive") };
            customAppUser.app_user_status = new DataProperty() { header = "App User Status", type = CRPropertyTypes.STRING, value = ((mobileUser.hold == 0) ? "Unhold" : "Hold") };
            customAppUser.user_hold_reason = new DataProperty() { header = "Hold User Description", type = CRPropertyTypes.STRING, value = mobileUser.hold_description };

            // FirstOrDefault returns null when no country code matches, and the check below
            // handles that case.
            var country = _dbcountries.Where(x => x.code == mobileUser.country).FirstOrDefault();

            // An unmatched code gives an empty country here, whereas a list row keeps the raw
            // code, so the same user can show different country values in the two places.
            string countryname = "";

            if (country != null)
            {
                countryname = country.name;
            }

            customAppUser.country = new DataProperty() { header = "Country", type = CRPropertyTypes.STRING, value = countryname };

            return customAppUser;
        }

        /// <summary>
        /// Constains all the properties in an MobileUser
        /// </summary>
        private class CustomAppUser
        {
            /// <summary>
            /// image1 to image3, selfie, locked and hold have no column in fields, so they travel
            /// in each row without being report columns.
            /// </summary>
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
            public string wallet_id { get; set; }
            public string status { get; set; }
            public string app_user_status { get; set; }
            public string user_hold_reason { get; set; }
            public int locked { get; set; }
            public int hold { get; set; }
            /// <summary>
            /// The dates stay DateTime values instead of being formatted. The "Last Login At"
            /// column reads updated_at.
            /// </summary>
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }

        /// <summary>
        /// Constains all the properties of a PendingRecord
        /// </summary>
        private class PendingRecord
        {
            /// <summary>
            /// These are the members the constructor sets for each request. originalRecord and
            /// newRecord are typed as object and hold CustomAppUserCR values, or nothing.
            /// </summary>
            public string type { get; set; }
            public string pendingAction { get; set; }
            public long changeRequestId { get; set; }
            public string requestedBy { get; set; }
            public DateTime requestedTime { get; set; }
            public object originalRecord { get; set; }
            public object newRecord { get; set; }
        }

        /// <summary>
        /// Class CusromAppUserCR in the Reponse Class
        /// </summary>
        private class CustomAppUserCR
        {
            /// <summary>
            /// GetRecord sets all eleven properties, some in the initializer and the rest by
            /// assignment, so a returned record has no null members.
            /// </summary>
            public DataProperty id { get; set; }
            public DataProperty firstName { get; set; }
            public DataProperty lastName { get; set; }
            public DataProperty uidType { get; set; }
            public DataProperty uid { get; set; }
            public DataProperty contact { get; set; }
            public DataProperty email { get; set; }
            public DataProperty country { get; set; }
            public DataProperty status { get; set; }
            public DataProperty app_user_status { get; set; }
            public DataProperty user_hold_reason { get; set; }
        }
    }
}
