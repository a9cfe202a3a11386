/*
 * Builds the backend role list payload. Every role becomes a RoleRecord whose properties each
 * carry a header, a type and a value. Every change request becomes a PendingRecord: its original
 * and new records, stored as JSON strings, are deserialized into Role objects and converted the
 * same way. The user levels are kept in a field first because GetRoleRecord reads them to resolve
 * each level's title. Both lists then go to the inherited GenerateResponseInt as tableData and
 * latestPendingRecordsAll.
 */
using WelreRix.Data;
using WelreRix.Models.Backend;
using ApplicationCore.Common;
using Newtonsoft.Json;
using System.Net;

namespace WelreRix.Responses.Backend
{
    class RoleListResponse : BaseResponse
    {
        /// <summary>
        /// Lookup list for level titles; it is set once in the constructor and read by every
        /// GetRoleRecord call.
        /// </summary>
        private List<UserLevel> _dbUserLevels;

        public RoleListResponse(List<Role> roles, List<UserLevel> userLevels, List<ChangeRequest> changeRequests, ApplicationCore.Common.Data.ResponseCode responseCode, HttpStatusCode statusCode)
        {

            // Must be assigned before any GetRoleRecord call below, because the title lookup runs
            // against this list and would throw if it were null.
            _dbUserLevels = userLevels;

            List<PendingRecord> latestPendingRecordsAll = new List<PendingRecord>();

            foreach (ChangeRequest changeRequest in changeRequests)
            {
                PendingRecord pendingRecord = new PendingRecord();
                pendingRecord.type = changeRequest.type;
                pendingRecord.changeRequestId = changeRequest.id;
                pendingRecord.pendingAction = changeRequest.pending_action;
                pendingRecord.requestedBy = changeRequest.requested_by;
                // The requested time is taken from updated_at, the change request's last update
                // time.
                pendingRecord.requestedTime = changeRequest.updated_at;


                // A null or empty original_record leaves originalRecord at its default, so a
                // pending record can carry only one side of the change.
                if (changeRequest.original_record != "" && changeRequest.original_record != null)
                {
                    var originalRecordObject = JsonConvert.DeserializeObject<Role>(changeRequest.original_record);
                    pendingRecord.originalRecord = GetRoleRecord(originalRecordObject);
                }

                // The same rule applies to new_record. A change request with neither string set is
                // still added, with both sides left unset.
                if (changeRequest.new_record != "" && changeRequest.new_record != null)
                {
                    var newRecordObject = JsonConvert.DeserializeObject<Role>(changeRequest.new_record);
                    pendingRecord.newRecord = GetRoleRecord(newRecordObject);
                }

                latestPendingRecordsAll.Add(pendingRecord);
            }

            // Rows keep the order of the roles list; no sorting or filtering happens here.
            List<RoleRecord> tableData = new List<RoleRecord>();

            foreach (Role role in roles)
            {
                tableData.Add(GetRoleRecord(role));
            }

            var responseData = new
            {
                tableData,
                latestPendingRecordsAll
            };

            GenerateResponseInt(responseData, responseCode, statusCode);
        }

        /// <summary>
        /// Maps one Role to display properties. status is "Inactive" only when disabled equals 1;
        /// any other value, such as 0 or 2, shows as "Active". locked, created_at and updated_at
        /// get an empty header, and id gets no header at all.
        /// </summary>
        private RoleRecord GetRoleRecord(Role role)
        {

            RoleRecord customUser = new RoleRecord();
            // The level title comes from the user levels passed in; if none matches
            // role.user_level, the title is left empty.
            var userLevelObject = _dbUserLevels.FirstOrDefault(l => l.level == role.user_level);
            customUser.id = new DataProperty { type = CRPropertyTypes.STRING, value = role.id };
            customUser.user_type = new DataProperty { header = "User Type", type = CRPropertyTypes.STRING, value = role.user_type };
            customUser.user_level = new DataProperty { header = "User Level", type = CRPropertyTypes.STRING, value = userLevelObject?.title };
            customUser.role_name = new DataProperty { header = "Role Name", type = CRPropertyTypes.STRING, value = role.role_name };
            // Typed STRING_ARRAY so the role's permission list passes through as a collection
            // rather than as text.
            customUser.permissions = new DataProperty { header = "Permissions", type = CRPropertyTypes.STRING_ARRAY, value = role.permissions };
            customUser.status = new DataProperty { header = "Status", type = CRPropertyTypes.STRING, value = role.disabled == 1 ? "Inactive" : "Active" };
            customUser.locked = new DataProperty { header = "", type = CRPropertyTypes.STRING, value = role.locked };
            customUser.created_at = new DataProperty { header = "", type = CRPropertyTypes.STRING, value = role.created_at };
            customUser.updated_at = new DataProperty { header = "", type = CRPropertyTypes.STRING, value = role.updated_at };
            return customUser;
        }

        /// <summary>
        /// Shape shared by tableData rows and by both sides of every pending record, so the two can
        /// be compared property by property.
        /// </summary>
        private class RoleRecord
        {
            public DataProperty id { get; set; }
            public DataProperty user_type { get; set; }
            public DataProperty user_level { get; set; }
            public DataProperty role_name { get; set; }
            public DataProperty permissions { get; set; }
            public DataProperty status { get; set; }
            public DataProperty locked { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
