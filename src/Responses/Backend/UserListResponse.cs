/*
 * Builds the backend user-list response by turning each user, and the before and after snapshots
 * of each pending change request, into rows of labelled DataProperty cells. GetCustomUser reads
 * role, branch and IPG provider names from the lookup lists held in the fields, so the constructor
 * stores those lists before it converts anything. Both lists are then handed to
 * GenerateResponseInt. A change request whose snapshot text is null or empty keeps a null
 * originalRecord or newRecord rather than an empty row.
 */
using ApplicationCore.Common;
using System.Net;
using WelreRix.Models.Backend;
using WelreRix.Data;
using Newtonsoft.Json;
using WelreRix.Models.Mobile;

namespace WelreRix.Responses.Backend
{
    class UserListResponse : BaseResponse
    {
        /// <summary>
        /// Lookup tables filled once by the constructor and only read by GetCustomUser to turn ids
        /// and codes into display names.
        /// </summary>
        private List<Role> _dbRoles;
        private List<Branch> _dbBranches;
        private List<IPGProvider> _dbIPGProviders;

        public UserListResponse(List<User> users, List<Role> roles, List<Branch> branches, List<IPGProvider> ipgProviders, List<ChangeRequest> changeRequests, ApplicationCore.Common.Data.ResponseCode responseCode, HttpStatusCode statusCode)
        {

            // These assignments must come before both loops, because every GetCustomUser call
            // queries these lists and would fail on a null list.
            _dbBranches = branches;
            _dbIPGProviders = ipgProviders;
            _dbRoles = roles;

            List<PendingRecord> latestPendingRecordsAll = new List<PendingRecord>();

            // Each change request becomes exactly one PendingRecord, in the order the list was
            // given.
            foreach (ChangeRequest changeRequest in changeRequests)
            {
                PendingRecord pendingRecord = new PendingRecord();
                pendingRecord.type = changeRequest.type;
                pendingRecord.changeRequestId = changeRequest.id;
                pendingRecord.pendingAction = changeRequest.pending_action;
                pendingRecord.requestedBy = changeRequest.requested_by;
                // The requested time comes from updated_at, the request row's last change, not
                // from a creation time.
                pendingRecord.requestedTime = changeRequest.updated_at;


                // UserService.Create never sets original_record, so create requests reach here
                // with null and keep a null originalRecord; only update requests carry both
                // snapshots.
                if (changeRequest.original_record != "" && changeRequest.original_record != null)
                {
                    // The snapshot is a JSON-serialised User and is formatted exactly like a table
                    // row, so the old and new versions can be compared cell by cell.
                    var originalRecordObject = JsonConvert.DeserializeObject<User>(changeRequest.original_record);
                    pendingRecord.originalRecord = GetCustomUser(originalRecordObject);
                }

                if (changeRequest.new_record != "" && changeRequest.new_record != null)
                {
                    var newRecordObject = JsonConvert.DeserializeObject<User>(changeRequest.new_record);
                    pendingRecord.newRecord = GetCustomUser(newRecordObject);
                }

                latestPendingRecordsAll.Add(pendingRecord);
            }

            // One row per user, in the order of the users list.
            List<CustomUser> tableData = new List<CustomUser>();

            foreach (var user in users)
            {
                tableData.Add(GetCustomUser(user));
            }

            // The anonymous object's property names, tableData and latestPendingRecordsAll, are
            // taken from the variable names and become the keys of the response data.
            var responseData = new
            {
                tableData,
                latestPendingRecordsAll
            };

            GenerateResponseInt(responseData, responseCode, statusCode);
        }

        /// <summary>
        /// Every cell is typed STRING. Status is derived from disabled: 1 gives "Inactive" and any
        /// other value, such as 0, gives "Active".
        /// </summary>
        private CustomUser GetCustomUser(User user)
        {
            CustomUser customUser = new CustomUser();

            customUser.id = new DataProperty { type = CRPropertyTypes.STRING, header = "ID", value = user.id };
            customUser.name = new DataProperty { type = CRPropertyTypes.STRING, header = "Name", value = user.name };
            customUser.email = new DataProperty { type = CRPropertyTypes.STRING, header = "Email", value = user.email };
            customUser.contact_number = new DataProperty { type = CRPropertyTypes.STRING, header = "Contact Number", value = user.contact };
            customUser.username = new DataProperty { type = CRPropertyTypes.STRING, header = "Username", value = user.username };
            customUser.status = new DataProperty { type = CRPropertyTypes.STRING, header = "Status", value = user.disabled == 1 ? "Inactive" : "Active" };
            customUser.locked = new DataProperty { type = CRPropertyTypes.STRING, header = "Locked", value = user.locked };
            customUser.created_at = new DataProperty { type = CRPropertyTypes.STRING, header = "Created At", value = user.created_at };
            customUser.updated_at = new DataProperty { type = CRPropertyTypes.STRING, header = "Updated At", value = user.updated_at };


            // The role is matched by id and the first match wins. If no role matches, the role
            // cell is left null rather than set to an empty value.
            var roleObject = _dbRoles.Where(x => x.id == user.role).FirstOrDefault();
            if (roleObject != null)
            {
                customUser.role = new DataProperty { type = CRPropertyTypes.STRING, header = "Role", value = roleObject.role_name };
            }

            var branchName = "";

            // The user type decides where branch_code is looked up. For "BACKEND" it is matched
            // against branch codes. For "IPGBANK" it is matched against provider bank codes and
            // the header becomes "IPG Bank". Any other type shows the raw code. A code with no
            // match shows an empty name.
            switch (user.type)
            {
                case "BACKEND":
                    var branchObject = _dbBranches.Where(b => b.branch_code == user.branch_code).FirstOrDefault();
                    branchName = branchObject != null ? branchObject.branch_name : "";
                    customUser.branch = new DataProperty { type = CRPropertyTypes.STRING, header = "Branch", value = branchName };
                    break;
                case "IPGBANK":
                    var ipgObject = _dbIPGProviders.Where(b => b.provider_bank_code == user.branch_code).FirstOrDefault();
                    branchName = ipgObject != null ? ipgObject.provider_bank_name : "";
                    customUser.branch = new DataProperty { type = CRPropertyTypes.STRING, header = "IPG Bank", value = branchName };
                    break;

                default:
                    customUser.branch = new DataProperty { type = CRPropertyTypes.STRING, header = "Branch", value = user.branch_code };
                    break;
            }



            return customUser;
        }

        /// <summary>
        /// Row shape for both the table and the pending snapshots: each property is one column,
        /// carrying its header, type and value.
        /// </summary>
        private class CustomUser
        {
            public DataProperty id { get; set; }
            public DataProperty name { get; set; }
            public DataProperty email { get; set; }
            public DataProperty contact_number { get; set; }
            public DataProperty username { get; set; }
            public DataProperty branch { get; set; }
            public DataProperty role { get; set; }
            public DataProperty status { get; set; }
            public DataProperty locked { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
