/*
 * Gathers what a role creation form needs: each permission group, reshaped into a small record,
 * and the list of user levels. Both go out under the keys permissionDatas and userLevels.
 */
using WelreRix.Models.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Collections.Generic;
using System.Net;

namespace WelreRix.Responses.Backend
{
    class RoleCreateInitialDataResponse : BaseResponse
    {
        public RoleCreateInitialDataResponse(List<Permission> permissions, List<UserLevel> userLevels,  ResponseCode responseCode, HttpStatusCode status)
        {
            List<PermissionData> permissionDatas = new();
            foreach (var permission in permissions)
            {
                PermissionData permissionData = new();
                permissionData.Type = permission.group_name;
                permissionData.UserType = permission.user_type;
                // The list reference is assigned, not copied, so the record shares the Permission
                // object's list.
                permissionData.Permissions = permission.permissions;
                permissionDatas.Add(permissionData);

            }

            // Anonymous member names become the keys, here permissionDatas and userLevels.
            var dataResponse = new
            {
                permissionDatas,
                userLevels
            };

            GenerateResponseInt(dataResponse, responseCode, status);
        }

        private class PermissionData
        {
            public string Type { get; set; }
            public string UserType { get; set; }
            public List<string> Permissions { get; set; }
        }
    }
}
