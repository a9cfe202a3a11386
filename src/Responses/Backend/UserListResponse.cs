using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using Newtonsoft.Json;
using System.Net;

namespace WelreRix.Responses.Backend
{
    public class UserListResponse : BaseResponse
    {
        public UserListResponse(List<User> users, List<Role> roles, List<Branch> branches, List<IPGProvider> iPGProviders, List<ChangeRequest> usersCR, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            List<PendingRecord> pendingRecords = new List<PendingRecord>();

            foreach (ChangeRequest cr in usersCR)
            {
                PendingRecord record = new PendingRecord();
                record.type = cr.type;
                record.changeRequestId = cr.id;
                record.pendingAction = cr.pending_action;
                record.requestedBy = cr.requested_by;
                record.requestedTime = cr.updated_at;

                if (cr.original_record != "" && cr.original_record != null)
                {
                    User originalRecord = JsonConvert.DeserializeObject<User>(cr.original_record);
                    record.originalRecord = GetRecord(originalRecord, roles, branches, iPGProviders);
                }

                if (cr.new_record != "" && cr.new_record != null)
                {
                    User newRecord = JsonConvert.DeserializeObject<User>(cr.new_record);
                    record.newRecord = GetRecord(newRecord, roles, branches, iPGProviders);
                }

                pendingRecords.Add(record);
            }

            var responseObj = new { users = users, roles = roles, branches = branches, iPGProviders = iPGProviders, pending_records = pendingRecords };
            GenerateResponseInt(responseObj, responseCode, statusCode);
        }

        private UserRecord GetRecord(User user, List<Role> roles, List<Branch> branches, List<IPGProvider> iPGProviders)
        {
            Role userRole = roles.Find(x => x.id == user.role);
            Branch userBranch = branches.Find(x => x.branch_code == user.branch_code);

            string roleAccess = "";

            for (int i = 0; i < userRole.ipg_providers.Length; i++)
            {
                long id = (long)userRole.ipg_providers[i];
                IPGProvider provider = iPGProviders.Find(x => x.id == id);

                if (i < userRole.ipg_providers.Length - 1)
                {
                    roleAccess += provider.name + ",";
                }
                else
                {
                    roleAccess += provider.name;
                }
            }


            UserRecord record = new UserRecord()
            {
                type = new DataProperty()
                {
                    header = "Type",
                    type = CRPropertyTypes.STRING,
                    value = user.type
                },
                name = new DataProperty()
                {
                    header = "Name",
                    type = CRPropertyTypes.STRING,
                    value = user.name
                },
                email = new DataProperty()
                {
                    header = "Email",
                    type = CRPropertyTypes.STRING,
                    value = user.email
                },
                contact = new DataProperty()
                {
                    header = "Contact",
                    type = CRPropertyTypes.STRING,
                    value = user.contact
                },
                username = new DataProperty()
                {
                    header = "Username",
                    type = CRPropertyTypes.STRING,
                    value = user.username
                },
                branch = new DataProperty()
                {
                    header = "Branch",
                    type = CRPropertyTypes.STRING,
                    value = userBranch.branch_name
                },
                role = new DataProperty()
                {
                    header = "Role",
                    type = CRPropertyTypes.STRING,
                    value = userRole.name
                },
                roleAccess = new DataProperty()
                {
                    header = "Role Access",
                    type = CRPropertyTypes.STRING,
                    value = roleAccess
                },
                status = new DataProperty()
                {
                    header = "Status",
                    type = CRPropertyTypes.STRING,
                    value = user.disabled == 1 ? "Inactive" : "Active"
                },
                created_at = new DataProperty()
                {
                    header = "Created At",
                    type = CRPropertyTypes.STRING,
                    value = user.created_at
                },
                updated_at = new DataProperty()
                {
                    header = "Updated At",
                    type = CRPropertyTypes.STRING,
                    value = user.updated_at
                }
            };

            return record;
        }


        private class UserRecord
        {
            public DataProperty type { get; set; }
            public DataProperty name { get; set; }
            public DataProperty email { get; set; }
            public DataProperty contact { get; set; }
            public DataProperty username { get; set; }
            public DataProperty branch { get; set; }
            public DataProperty role { get; set; }
            public DataProperty roleAccess { get; set; }
            public DataProperty status { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
