/*
 * Manages roles through a maker-checker flow. Create and edit requests are not applied directly;
 * instead they are stored as pending change requests that hold the role serialized to JSON, and
 * Approval later applies or discards them. Create and Edit both reject a name that a stored role
 * already uses or that appears in any pending role change request. Edit also refuses when an
 * update request for the same role is already pending. Edit marks the role locked until Approval
 * approves or rejects the request, which clears the flag. Every successful path records an
 * activity log entry under the caller's username.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models;
using WelreRix.Models.Backend;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Responses.Backend;
using Logger_.NET_;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace WelreRix.Services.Backend
{
    /// <summary>
    /// Reads roles and their change requests through the shared database context. Read methods
    /// return data directly, while write methods only queue change requests for another user to
    /// approve.
    /// </summary>
    class RoleService : IRoleService
    {
        /// <summary>
        /// The activity log records user-facing actions under a username and is separate from the
        /// diagnostic _log below.
        /// </summary>
        IActivityLogService _ActivityLog;
        IApplicationDBContext _dbContext;
        private readonly Log _log;

        /// <summary>
        /// Module key stamped on every role change request and used to filter them; List filters by
        /// BackendModules.ROLE directly, which is the same value.
        /// </summary>
        public readonly string _Module = BackendModules.ROLE;
        public RoleService(IActivityLogService activityLogService, IApplicationDBContext dBContext, Log log)
        {
            _ActivityLog = activityLogService;
            _dbContext = dBContext;
            _log = log;
        }

        /// <summary>
        /// Loads all roles and user levels in full, along with the pending role change requests. A
        /// super admin sees every pending request, while other users do not see their own, since
        /// Approval refuses to let them decide those.
        /// </summary>
        public async Task<BaseResponse> List(BaseRequest request)
        {
            var roles = _dbContext.Roles.ToList();
            var userLevels = _dbContext.UserLevels.ToList();
            List<ChangeRequest> pendingChangeRequests;
            if (request.Auth.IsSuperAdmin())
            {
                pendingChangeRequests = _dbContext.ChangeRequests
                    .Where(cr => cr.type == BackendModules.ROLE && cr.auth_action == AuthActions.PENDING)
                    .ToList();
            }
            else
            {
                pendingChangeRequests = _dbContext.ChangeRequests
                    .Where(cr => cr.type == BackendModules.ROLE && cr.auth_action == AuthActions.PENDING && cr.requested_by != request.Auth.Username)
                    .ToList();
            }
            var response = new RoleListResponse(roles, userLevels, pendingChangeRequests, ResponseCode.SUCCESS, HttpStatusCode.OK);
            await _ActivityLog.Info(ActivityTypes.VIEW, "view roles list", request.Auth.Username);
            return response;
        }

        /// <summary>
        /// Supplies the choices for the role create form: every permission, but only user levels
        /// below 100, so levels of 100 and above are left out of the offered list.
        /// </summary>
        public async Task<BaseResponse> GetRoleCreateInitialData(BaseRequest request)
        {
            var permissions = _dbContext.Permissions.ToList();
            var userLevels = _dbContext.UserLevels.Where(x => x.level < 100).ToList();
            await _ActivityLog.Info(ActivityTypes.VIEW, "navigated to role create", request.Auth.Username);
            return new RoleCreateInitialDataResponse(permissions, userLevels, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }

        /// <summary>
        /// Validates the name and queues a CREATE change request; the role is only added to Roles
        /// when Approval approves it. Any exception becomes an EXCEPTION response with status 500
        /// that carries the exception message.
        /// </summary>
        public async Task<BaseResponse> Create(RoleCreateRequest request)
        {
            try
            {
                var role = new Role
                {
                    role_name = request.role_name,
                    user_level = request.user_level,
                    user_type = request.user_type,
                    permissions = request.permissions,
                    disabled = request.disabled,
                };
                // Names must be unique among stored roles; a duplicate returns ROLE_EXISTS with
                // status 422.
                if (_dbContext.Roles.Any(x => x.role_name == role.role_name))
                {
                    BaseResponse resp = BaseResponse.GenerateResponse(new ErrorDataBody<string>("Role name already exists"), ResponseCode.ROLE_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("CreateRole", "Role name already exists", false);
                    return resp;
                }
                // Finds pending role requests by searching their JSON text for the exact fragment
                // the serializer writes for this name; for example, role_name Admin looks for
                // "role_name":"Admin". This catches both pending creates and pending edits that
                // would claim the same name.
                if (_dbContext.ChangeRequests.Where(cr => cr.type == _Module && cr.auth_action == AuthActions.PENDING && cr.new_record.Contains("\"role_name\":\"" + role.role_name + "\"")).ToList().Count > 0)
                {
                    BaseResponse resp = BaseResponse.GenerateResponse(new ErrorDataBody<string>("Already this rolename has a pending request"), ResponseCode.ROLE_PENDING_REQUEST_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("CreateRole", "Already this rolename has a pending request", false);
                    return resp;
                }
                // The new role has no id yet. new_record holds the whole role as JSON so Approval
                // can rebuild it, and requested_by lets Approval block self-approval.
                var changeRequest = new ChangeRequest
                {
                    type = _Module,
                    pending_action = PendingActions.CREATE,
                    auth_action = AuthActions.PENDING,
                    new_record = JsonConvert.SerializeObject(role),
                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };
                _dbContext.ChangeRequests.Add(changeRequest);
                // The request is saved before the activity log entry is written, so a failed save
                // returns the exception response without logging the create.
                await _dbContext.SaveChangesAsync();
                BaseResponse response = BaseResponse.GenerateResponse(new SuccessDataBody<string>("Role sent for approval"), ResponseCode.SUCCESS);
                await _ActivityLog.Warning(ActivityTypes.CREATE, $"role create request : role - {request.role_name}", request.Auth.Username);
                _log.Info("CreateRole", "Role sent for approval", false);
                return response;
            }
            catch (Exception e)
            {
                BaseResponse resp = BaseResponse.GenerateResponse(new ErrorDataBody<string>(e.Message), ResponseCode.EXCEPTION, HttpStatusCode.InternalServerError);
                _log.Info("Exception", e, false);
                return resp;
            }
        }

        /// <summary>
        /// Looks the role up by primary key; an unknown id returns ROLE_NOT_FOUND with status 422
        /// and writes no activity entry.
        /// </summary>
        public async Task<BaseResponse> GetRoleForEdit(GetItemForEditRequest request)
        {
            var role = _dbContext.Roles.Find(request.Id);
            if (role == null)
            {
                return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Role not found"), ResponseCode.ROLE_NOT_FOUND, HttpStatusCode.UnprocessableEntity);
            }
            await _ActivityLog.Info(ActivityTypes.VIEW, $"get role for edit request: role - {role.role_name}", request.Auth.Username);
            return await BaseResponse.GenerateResponseAsync(new SuccessDataBody<Role>(role), ResponseCode.SUCCESS);
        }

        /// <summary>
        /// Queues an UPDATE change request that holds both the current and the proposed role, and
        /// locks the role until the request is decided; none of the role's other fields change
        /// here.
        /// </summary>
        public async Task<BaseResponse> Edit(RoleEditRequest request)
        {
            try
            {
                var role = _dbContext.Roles.Find(request.id);
                // original_record is serialized from this clone, which is taken before the lock
                // flag is set below.
                var originalRecord = (Role)role.Clone();
                // Only one pending UPDATE per role is allowed; this case returns status 400 rather
                // than 422.
                if (_dbContext.ChangeRequests.Any(x => x.type == _Module && x.auth_action == AuthActions.PENDING && x.pending_action == PendingActions.UPDATE && x.original_id == request.id))
                {
                    _log.Warning("EditRole", $"Pending change request for Role '{originalRecord.role_name}' exists", false);
                    return BaseResponse.GenerateResponse(new ErrorDataBody<string>($"Pending change request for Role '{originalRecord.role_name}' exists"), ResponseCode.ROLE_PENDING_REQUEST_EXISTS, HttpStatusCode.BadRequest);
                }
                // Excludes the role itself, so keeping the same name passes this check.
                if (_dbContext.Roles.Any(x => x.id != request.id && x.role_name == request.role_name))
                {
                    _log.Warning("EditRole", "Role name already exists", false);
                    return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Role name already exists"), ResponseCode.ROLE_EXISTS, HttpStatusCode.BadRequest);
                }
                // Uses the same JSON text search as Create. It does not exclude this role, so any
                // pending role request carrying the requested name blocks the edit.
                if (_dbContext.ChangeRequests.Where(cr => cr.type == _Module && cr.auth_action == AuthActions.PENDING && cr.new_record.Contains("\"role_name\":\"" + request.role_name + "\"")).ToList().Count > 0)
                {
                    _log.Warning("EditRole", "Already this rolename has a pending request", false);
                    return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Already this rolename has a pending request"), ResponseCode.INVALID_PENDING_ACTION_ERROR, HttpStatusCode.UnprocessableEntity);
                }
                // The lock is saved with the change request, so either both are stored or neither.
                _dbContext.Roles.Find(request.id).locked = 1;
                // Keeps the id so that Approval knows which stored role to overwrite.
                var updatedRecord = new Role
                {
                    id = request.id,
                    role_name = request.role_name,
                    user_level = request.user_level,
                    user_type = request.user_type,
                    permissions = request.permissions,
                    disabled = request.disabled,
                };
                // original_id is the field the pending-UPDATE check above matches on.
                var changeRequest = new ChangeRequest
                {
                    type = _Module,
                    pending_action = PendingActions.UPDATE,
                    auth_action = AuthActions.PENDING,
                    original_id = (int)request.id,
                    original_record = JsonConvert.SerializeObject(originalRecord),
                    new_record = JsonConvert.SerializeObject(updatedRecord),
                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };
                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"role edit request : role - {role.role_name}", request.Auth.Username);
                _log.Info("EditRole", "Sent for approval", false);
                return BaseResponse.GenerateResponse(new SuccessDataBody<string>("Role sent for approval"), ResponseCode.SUCCESS);
            }
            catch (Exception e)
            {
                _log.Info("Exception", e, false);
                return BaseResponse.GenerateResponse(new ErrorDataBody<string>(e.Message), ResponseCode.EXCEPTION, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Decides a pending role change request. Approve applies it, adding a new role for CREATE
        /// or copying fields onto the stored role for UPDATE; reject only marks it. Either way, the
        /// caller is recorded in authenticated_by. The request must exist with this module type and
        /// still be PENDING, and unless the caller is a super admin it must come from another user.
        /// </summary>
        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            // Filtering on type keeps change requests from other modules from being decided here;
            // such an id ends in the not-found response at the bottom.
            var changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();
            if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
            {
                return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Same user detected"), ResponseCode.ROLE_EXISTS, HttpStatusCode.UnprocessableEntity);
            }
            if (changeRequest != null)
            {
                // Prevents deciding a request twice, for example a second approve of a CREATE that
                // would insert the role again.
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    return BaseResponse.GenerateResponse(new ErrorDataBody<string>("This request has already been Approved/Rejected"), ResponseCode.ROLE_PENDING_REQUEST_EXISTS, HttpStatusCode.UnprocessableEntity);
                }
                // For CREATE the deserialized role has no id and is inserted as a new row; for
                // UPDATE, role.id points at the stored role.
                Role role = JsonConvert.DeserializeObject<Role>(changeRequest.new_record);
                if (request.actionTaken == "approve")
                {
                    if (changeRequest.pending_action == PendingActions.CREATE)
                    {

                        // This is the same row as changeRequest, fetched by key; the single save
                        // below stores both the approval and the new role.
                        var otherChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                        _dbContext.Roles.Add(role);

                        otherChangeRequest.auth_action = AuthActions.APPROVED;
                        otherChangeRequest.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();
                        var msg = $"a role with pending action {changeRequest.pending_action}, {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : role - {role.role_name}";
                        await _ActivityLog.Info(ActivityTypes.APPROVE, msg, request.Auth.Username);
                        return BaseResponse.GenerateResponse(new SuccessDataBody<string>("Request approved successfully"), ResponseCode.SUCCESS);
                    }
                    else if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Copies each editable field onto the tracked entity and clears the lock
                        // that Edit set; the id and any other columns stay as stored.
                        var toBeEditedRecord = _dbContext.Roles.Find(role.id);
                        toBeEditedRecord.user_type = role.user_type;
                        toBeEditedRecord.user_level = role.user_level;
                        toBeEditedRecord.role_name = role.role_name;
                        toBeEditedRecord.permissions = role.permissions;
                        toBeEditedRecord.disabled = role.disabled;
                        toBeEditedRecord.locked = 0;

                        var otherChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                        otherChangeRequest.auth_action = AuthActions.APPROVED;
                        otherChangeRequest.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();
                        var msg = $"a role with pending action {changeRequest.pending_action}, {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : role - {role.role_name}";
                        await _ActivityLog.Info(ActivityTypes.APPROVE, msg, request.Auth.Username);
                        return BaseResponse.GenerateResponse(new SuccessDataBody<string>("Request approved successfully"), ResponseCode.SUCCESS);
                    }
                    // Pending actions other than CREATE and UPDATE cannot be approved here.
                    return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Invalid change request type"), ResponseCode.INVALID_PENDING_ACTION_ERROR, HttpStatusCode.UnprocessableEntity);
                }
                else if (request.actionTaken == "reject")
                {
                    var otherChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                    otherChangeRequest.auth_action = AuthActions.REJECTED;
                    otherChangeRequest.authenticated_by = request.Auth.Username;
                    // Only UPDATE requests locked a role, so only they unlock one; a rejected
                    // CREATE leaves no role behind.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        _dbContext.Roles.Find(role.id).locked = 0;
                    }
                    await _dbContext.SaveChangesAsync();
                    var msg = $"a role with pending action {changeRequest.pending_action}, {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : role - {role.role_name}";
                    await _ActivityLog.Info(ActivityTypes.REJECT, msg, request.Auth.Username);
                    return BaseResponse.GenerateResponse(new SuccessDataBody<string>("Request rejected successfully"), ResponseCode.SUCCESS);
                }
                // actionTaken must be exactly approve or reject, compared case-sensitively.
                return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Unrecognized action"), ResponseCode.UNRECOGNIZED_ACTION_ERROR, HttpStatusCode.UnprocessableEntity);
            }
            return BaseResponse.GenerateResponse(new ErrorDataBody<string>("Change request not found"), ResponseCode.CHANEGE_REQUEST_NOT_FOUND, HttpStatusCode.UnprocessableEntity);
        }
    }
}
