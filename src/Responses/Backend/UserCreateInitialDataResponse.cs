/*
 * Gathers five reference lists (branches, permission groups, roles, IPG providers and banks) and
 * copies selected fields of each item into small private DTOs, using one loop per list. The five
 * output lists are bundled into an anonymous object and passed, with the response code and HTTP
 * status, to the inherited GenerateResponseInt.
 */
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Net;

namespace WelreRix.Responses.Backend
{
    class UserCreateInitialDataResponse : BaseResponse
    {
        /// <summary>
        /// Each input list is walked once, in order. An empty list yields an empty output list,
        /// while a null one throws at its foreach.
        /// </summary>
        public UserCreateInitialDataResponse(List<Branch> branches, List<Permission> permissions, List<Role> roles, List<IPGProvider> ipgProviders, List<Bank> banks, ResponseCode responseCode, HttpStatusCode status)
        {

            List<PermissionData> permissionData = new List<PermissionData>();
            List<RoleData> roleData = new List<RoleData>();
            List<CustomData> ipgData = new List<CustomData>();
            List<CustomData> branchData = new List<CustomData>();
            List<BankData> bankData = new List<BankData>();


            // Branches fill all three CustomData properties: Id, Code and Name.
            foreach (var branch in branches)
            {
                CustomData newBranch = new CustomData();

                newBranch.Id = branch.id;
                newBranch.Code = branch.branch_code;
                newBranch.Name = branch.branch_name;

                branchData.Add(newBranch);
            }

            // group_name is sent as Type. The permission list is assigned by reference, so the
            // output holds the same list instance as the model.
            foreach (var item in permissions)
            {
                PermissionData newItem = new PermissionData();

                newItem.Type = item.group_name;
                newItem.UserType = item.user_type;
                newItem.Permissions = item.permissions;

                permissionData.Add(newItem);
            }

            // Role entries keep the id as RoleId alongside the name, user type and permission
            // list.
            foreach (var item in roles)
            {
                RoleData newItem = new RoleData();

                newItem.RoleName = item.role_name;
                newItem.RoleId = item.id;
                newItem.UserType = item.user_type;
                newItem.Permissions = item.permissions;

                roleData.Add(newItem);
            }

            // CustomData is reused for providers, but only Name and Code are set, so Id stays 0
            // for every provider entry.
            foreach (var item in ipgProviders)
            {
                CustomData newItem = new CustomData();

                newItem.Name = item.provider_bank_name;
                newItem.Code = item.provider_bank_code;

                ipgData.Add(newItem);
            }

            // Bank entries keep only the name and code, in the same order as the banks list.
            foreach (var item in banks)
            {
                BankData newItem = new BankData();

                newItem.BankName = item.bank_name;
                newItem.BankCode = item.bank_code;

                bankData.Add(newItem);
            }

            var responseData = new
            {
                branchData,
                permissionData,
                roleData,
                ipgData,
                bankData
            };

            GenerateResponseInt(responseData, responseCode, status);

        }
        private class PermissionData
        {
            public string Type { get; set; }

            public string UserType { get; set; }

            public List<string> Permissions { get; set; }

        }

        /// <summary>
        /// Shared by branches and IPG providers; only branches set Id.
        /// </summary>
        private class CustomData
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public string Code { get; set; }

        }

        private class RoleData
        {
            public string RoleName { get; set; }

            public long RoleId { get; set; }

            public string UserType { get; set; }

            public List<string> Permissions { get; set; }

        }

        private class BankData
        {
            public string BankName { get; set; }

            public string BankCode { get; set; }

        }
    }


}
