/*
 * Manages backend users with a two-step flow in which one user submits a change and another user
 * approves it. Create and Edit do not write user rows directly. Instead they save a ChangeRequest
 * of this module's type with a pending auth_action and JSON snapshots of the user. Approval later
 * applies or discards that request. Edit sets the user's locked flag before saving its request,
 * and both approving and rejecting an update set it back to 0. Duplicate checks look at existing
 * users and also at pending requests, by matching the serialised username text. The password
 * methods change the user row directly, with no change request.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Responses;
using WelreRix.Responses.Backend;
using Logger_.NET_;
using Newtonsoft.Json;
using System.Net;

namespace WelreRix.Services.Backend
{
    internal class UserService: IUserService
    {
        private IApplicationDBContext _dbContext;
        private IActivityLogService _ActivityLog;

        private Log _log;
        /// <summary>
        /// Change-request type used both when saving requests and when filtering them, so this
        /// service only sees user requests.
        /// </summary>
        private readonly string _Module = BackendModules.USER;
        public UserService(IApplicationDBContext dBContext, IActivityLogService activityLog, Log log)
        {
            this._dbContext = dBContext;
            this._log = log;
            _ActivityLog = activityLog;
        }

        /// <summary>
        /// Loads all users, roles, branches and IPG providers into memory for the table. A super
        /// admin sees every pending user request. Anyone else sees only requests someone else
        /// submitted, which matches Approval's rule that a non-super-admin may not decide their own
        /// request.
        /// </summary>
        public async Task<BaseResponse> List(BaseRequest request)
        {
            List<User> users = _dbContext.Users.ToList();
            List<Role> roles = _dbContext.Roles.ToList();
            List<Branch> branches = _dbContext.Branches.ToList();
            List<IPGProvider> iPGProviders = _dbContext.IPGProviders.ToList();
            List<ChangeRequest> usersCR;
            if (request.Auth.IsSuperAdmin())
            {
                usersCR = _dbContext.ChangeRequests
                    .Where(cr => cr.type == BackendModules.USER)
                    .Where(cr => cr.auth_action == AuthActions.PENDING)
                    .ToList();
            }
            else
            {
                usersCR = _dbContext.ChangeRequests
                .Where(cr => cr.type == BackendModules.USER)
                    .Where(cr => cr.auth_action == AuthActions.PENDING)
                    .Where(cr => cr.requested_by != request.Auth.Username)
                    .ToList();
            }

            UserListResponse response = new UserListResponse(users, roles, branches, iPGProviders, usersCR, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
            await _ActivityLog.Info(ActivityTypes.VIEW, "view users list", request.Auth.Username);
            return response;
        }

        /// <summary>
        /// Builds the new user from the request, hashing the password with SupportUtils.CreateMD5.
        /// It then checks email, then username, then pending requests, and returns a 422 for the
        /// first conflict found. Otherwise it saves a change request holding only new_record. Any
        /// exception is turned into a 500 that carries the exception message.
        /// </summary>
        public async Task<BaseResponse> Create(UserCreateRequest request)
        {
            try
            {
                User user = new User();
                user.type = request.type;
                user.name = request.name;
                user.email = request.email;
                user.contact = request.contact;
                user.username = request.username;
                user.branch_code = request.branch_code;
                user.role = request.role;
                user.disabled = request.disabled;
                user.password = SupportUtils.CreateMD5(request.password);
                // A new user starts with resetpw set to 1. ResetPassword sets it to 0 once the old
                // password has been verified.
                user.resetpw = 1;

                User userMatchingEmail = _dbContext.Users.FirstOrDefault(x => x.email == user.email);
                User userMatchingUsername = _dbContext.Users.FirstOrDefault(x => x.username == user.username);

                // This is a substring test on the stored JSON text. For username alice the pattern
                // is "username":"alice" with the closing quote, so a pending request for alice2
                // does not match but one for alice does. It relies on the serialiser writing the
                // property with no space after the colon.
                List<ChangeRequest> usersCR = _dbContext.ChangeRequests
                .Where(cr => cr.type == _Module)
                .Where(cr => cr.auth_action == AuthActions.PENDING)
                .Where(cr => cr.new_record.Contains($"\"username\":\"{user.username}\"")).ToList();

                if (userMatchingEmail != null)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Email already exists" }, ResponseCode.USER_EMAIL_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("CreateUser", "Email already exists");
                    return response;
                }

                if (userMatchingUsername != null)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Username already exists" }, ResponseCode.USER_USERNAME_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("CreateUser", "Username already exists");
                    return response;
                }

                if (usersCR.Count > 0)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Already this username has a pending request" }, ResponseCode.USER_USERNAME_EXISTS_AND_PENDING, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("CreateUser", "Already this username has a pending request");
                    return response;
                }

                ChangeRequest changeRequest = new ChangeRequest();
                changeRequest.type = _Module;
                changeRequest.pending_action = PendingActions.CREATE;
                changeRequest.auth_action = AuthActions.PENDING;
                // The whole User is serialised, including the hashed password and resetpw.
                // Approval later deserialises this text and adds it to Users as it is.
                changeRequest.new_record = JsonConvert.SerializeObject(user);
                changeRequest.requested_branch_code = request.Auth.Branch;
                changeRequest.requested_by = request.Auth.Username;
                _dbContext.ChangeRequests.Add(changeRequest);
                // Only the change request is stored here; Users is untouched until Approval
                // approves it.
                await _dbContext.SaveChangesAsync();

                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "User sent for approval" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                await _ActivityLog.Warning(ActivityTypes.CREATE, $"new user create request: new user - {request.username}", request.Auth.Username);
                _log.Info("CreateUser", "User sent for approval");
                return resp;
            }
            catch (Exception ex)
            {
                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = ex.Message }, ResponseCode.SERVER_ERROR, HttpStatusCode.InternalServerError);
                _log.Info("Exception", ex);
                return resp;
            }
        }

        /// <summary>
        /// Finds the user by primary key and returns the editable fields plus locked and the
        /// timestamps, leaving out the password hash and resetpw. A missing id returns a 404 before
        /// any activity is logged.
        /// </summary>
        public async Task<BaseResponse> GetUserForEdit(GetItemForEditRequest request)
        {
            User user = _dbContext.Users.Find(request.Id);
            if (user == null) { return BaseResponse.GenerateResponse(new { msg = "User not found" }, ResponseCode.USER_EMAIL_EXISTS, HttpStatusCode.NotFound); }
            await _ActivityLog.Info(ActivityTypes.VIEW, $"get user for edit request: user - {user.username}", request.Auth.Username);
            return await BaseResponse.GenerateResponseAsync(new
            {
                user = new
                {
                    id = user.id,
                    type = user.type,
                    name = user.name,
                    email = user.email,
                    contact = user.contact,
                    username = user.username,
                    branch_code = user.branch_code,
                    role = user.role,
                    disabled = user.disabled,
                    locked = user.locked,
                    created_at = user.created_at,
                    updated_at = user.updated_at,
                }
            }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
        }

        /// <summary>
        /// Checks for conflicts, locks the user, and stores a change request that pairs a snapshot
        /// of the current row with the requested values. An unknown id returns a 404. Any exception
        /// returns a 500 with the message.
        /// </summary>
        public async Task<BaseResponse> Edit(UserEditRequest request)
        {
            try
            {
                User user = _dbContext.Users.Find(request.id);

                if (user == null)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "User not found" }, ResponseCode.USER_USERNAME_EXISTS_AND_PENDING, HttpStatusCode.NotFound);
                    _log.Warning("EditUser", "User not found");
                    return response;
                }

                // This uses the same JSON substring test as Create but with the requested
                // username, so a second pending request naming that username is refused.
                List<ChangeRequest> usersCR = _dbContext.ChangeRequests
                .Where(cr => cr.type == _Module)
                .Where(cr => cr.auth_action == AuthActions.PENDING)
                .Where(cr => cr.new_record.Contains($"\"username\":\"{request.username}\"")).ToList();

                // The user's own id is excluded, so keeping the current email or username does not
                // count as a clash.
                User userMatchingEmail = _dbContext.Users.FirstOrDefault(x => x.id != request.id && x.email == request.email);
                User userMatchingUsername = _dbContext.Users.FirstOrDefault(x => x.id != request.id && x.username == request.username);
                if (userMatchingEmail != null)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Email already exists" }, ResponseCode.USER_EMAIL_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("EditUser", "Email already exists");
                    return response;
                }

                if (userMatchingUsername != null)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Username already exists" }, ResponseCode.USER_USERNAME_EXISTS, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("EditUser", "Username already exists");
                    return response;
                }

                if (usersCR.Count > 0)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Already this username has a pending request" }, ResponseCode.USER_USERNAME_EXISTS_AND_PENDING, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("EditUser", "Already this username has a pending request");
                    return response;
                }

                // The clone is taken before locked is set, so original_record holds the row
                // exactly as it was before the edit.
                User originalRecord = (User)user.Clone();
                // The lock is saved in its own SaveChangesAsync, before the change request is
                // added. If the second save throws, the user stays locked and the catch returns a
                // 500.
                user.locked = 1;
                await _dbContext.SaveChangesAsync();


                // Password, resetpw, locked and the timestamps are left at their defaults.
                // Approval copies only the listed fields, so those values on the stored row stay
                // unchanged.
                User updatedRecord = new User();
                updatedRecord.id = request.id;
                updatedRecord.type = request.type;
                updatedRecord.name = request.name;
                updatedRecord.email = request.email;
                updatedRecord.contact = request.contact;
                updatedRecord.username = request.username;
                updatedRecord.branch_code = request.branch_code;
                updatedRecord.role = request.role;
                updatedRecord.disabled = request.disabled;

                ChangeRequest changeRequest = new ChangeRequest()
                {
                    type = _Module,
                    pending_action = PendingActions.UPDATE,
                    auth_action = AuthActions.PENDING,
                    original_record = JsonConvert.SerializeObject(originalRecord),
                    new_record = JsonConvert.SerializeObject(updatedRecord),
                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };

                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();

                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Sent for approval" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"user edit request : user - {originalRecord.username}", request.Auth.Username);
                _log.Info("EditUser", "Sent for approval");
                return resp;
            }
            catch (Exception ex)
            {
                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = ex.Message }, ResponseCode.SERVER_ERROR, HttpStatusCode.InternalServerError);
                _log.Info("Exception", ex);
                return resp;
            }
        }

        /// <summary>
        /// Loads the request by id, limited to user requests. A non-super-admin deciding their own
        /// request gets a 401, and this check runs before the pending check. A request that is no
        /// longer pending gets a 400. Then actionTaken must be exactly "approve" or "reject"; any
        /// other text returns a 400, as does an id that is not found.
        /// </summary>
        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            ChangeRequest changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

            if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
            {
                BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Same user detected" }, ResponseCode.USER_EMAIL_EXISTS, HttpStatusCode.Unauthorized);
                return response;
            }

            if (changeRequest != null)
            {
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "This request has already been Approved/Rejected" }, ResponseCode.USER_USERNAME_EXISTS, HttpStatusCode.BadRequest);
                    return response;
                }

                // new_record is read for both kinds of request. Create adds this User as a new
                // row, while update only uses its id and copied fields.
                User user = JsonConvert.DeserializeObject<User>(changeRequest.new_record);


                if (request.actionTaken == "approve")
                {
                    if (changeRequest.pending_action == PendingActions.CREATE)
                    {
                        // The new user is saved first. The request is marked approved in a second
                        // save, so a failure between the two leaves the user created while the
                        // request is still pending.
                        _dbContext.Users.Add(user);
                        await _dbContext.SaveChangesAsync();
                        
                        ChangeRequest changeRequestToUpdate = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestToUpdate.auth_action = AuthActions.APPROVED;
                        changeRequestToUpdate.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();

                        BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Request approved successfully" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                        string activityLog = "a user with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : user - " + user.username;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, activityLog, request.Auth.Username);
                        return resp;
                    }

                    else if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Copies the approved fields onto the tracked row and clears locked. The
                        // user change and the approval mark are written by the same
                        // SaveChangesAsync.
                        User originalRecord = _dbContext.Users.Find(user.id);
                        originalRecord.type = user.type;
                        originalRecord.name = user.name;
                        originalRecord.email = user.email;
                        originalRecord.contact = user.contact;
                        originalRecord.username = user.username;
                        originalRecord.branch_code = user.branch_code;
                        originalRecord.role = user.role;
                        originalRecord.disabled = user.disabled;
                        originalRecord.locked = 0;

                        ChangeRequest changeRequestToUpdate = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestToUpdate.auth_action = AuthActions.APPROVED;
                        changeRequestToUpdate.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();

                        BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Request approved successfully" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                        string activityLog = "a user with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : user - " + request.Auth.Username;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, activityLog, request.Auth.Username);
                        return resp;
                    }

                    else
                    {
                        // Any pending_action other than CREATE or UPDATE is refused and leaves the
                        // request pending.
                        BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Invalid change request type" }, ResponseCode.USER_USERNAME_EXISTS_AND_PENDING, HttpStatusCode.BadRequest);
                        return response;
                    }
                }
                else if (request.actionTaken == "reject")
                {
                    // Rejecting marks the request and records who decided it. For an update it
                    // also unlocks the user, all in one save. A rejected create leaves Users
                    // untouched.
                    ChangeRequest changeRequestToUpdate = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestToUpdate.auth_action = AuthActions.REJECTED;
                    changeRequestToUpdate.authenticated_by = request.Auth.Username;

                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        User originalRecord = _dbContext.Users.Find(user.id);
                        originalRecord.locked = 0;
                    }

                    await _dbContext.SaveChangesAsync();

                    BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Request rejected successfully" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                    string activityLog = "a user with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : user - " + request.Auth.Username;
                    await _ActivityLog.Info(ActivityTypes.REJECT, activityLog, request.Auth.Username);
                    return resp;
                }
                else
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Unrecognized action" }, ResponseCode.UNRECOGNIZED_ACTION_REQUEST, HttpStatusCode.BadRequest);
                    return response;
                }
            }
            else
            {
                BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Change request not found" }, ResponseCode.CHANGE_REQUEST_TYPE_NOT_RECOGNIZED, HttpStatusCode.BadRequest);
                return response;
            }
        }
        
        /// <summary>
        /// Supplies the form's choices: IPG providers, branches and banks that are both enabled and
        /// unlocked, all permissions, and enabled roles whose user_level is below 100. For example,
        /// level 99 is offered and level 100 is not.
        /// </summary>
        public async Task<BaseResponse> GetUserCreateInitialData(BaseRequest request)
        {
            List<IPGProvider> ipgProviders = _dbContext.IPGProviders.Where(x => x.disabled == 0).Where(x => x.locked == 0).ToList();
            List<Branch> branches = _dbContext.Branches.Where(x => x.disabled == 0).Where(x => x.locked == 0).ToList();
            List<Bank> banks = _dbContext.Banks.Where(x => x.disabled == 0).Where(x => x.locked == 0).ToList();
            List<Permission> permissions = _dbContext.Permissions.ToList();
            List<Role> roles = _dbContext.Roles.Where(r => r.user_level < 100).Where(r => r.disabled == 0).ToList();

            await _ActivityLog.Info(ActivityTypes.VIEW, "navigated to user create", request.Auth.Username);

            return new UserCreateInitialDataResponse(branches, permissions, roles, ipgProviders, banks, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
        }
        /// <summary>
        /// Sets a new hash for the user named in the request, not for the caller, with no change
        /// request and no old-password check, and sets resetpw to 1. The activity entry is recorded
        /// under the caller's username. If no user has that username, the null user throws and the
        /// catch returns a 500.
        /// </summary>
        public async Task<BaseResponse> ChangePassword(UserChangePasswordRequest request)
        {
            try
            {
                User user = _dbContext.Users.Where(x => x.username == request.username).FirstOrDefault();
                user.password = SupportUtils.CreateMD5(request.password);
                user.resetpw = 1;

                await _dbContext.SaveChangesAsync();

                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Password Changed Successfully" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                _log.Info("ChangePassword", "Change password Successful");
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"user password changed : user - {user.username}", request.Auth.Username);
                return resp;
            }
            catch (Exception ex)
            {
                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = ex.Message }, ResponseCode.SERVER_ERROR, HttpStatusCode.InternalServerError);
                _log.Info("Exception", ex);
                return resp;
            }

        }

        /// <summary>
        /// Hashes old_password and compares it with the stored hash. On a mismatch it returns a 422
        /// and records an error activity. On a match it stores the new hash and sets resetpw to 0.
        /// </summary>
        public async Task<BaseResponse> ResetPassword(UserResetPasswordRequest request)
        {
            try
            {
                User user = _dbContext.Users.Where(x => x.username == request.username).FirstOrDefault();
                string currentUserPassword = SupportUtils.CreateMD5(request.old_password);

                // The comparison is between hash strings, so it only succeeds if both were made by
                // CreateMD5 from the same password text.
                if (user.password != currentUserPassword)
                {
                    BaseResponse response = BaseResponse.GenerateResponse(new { msg = "Old-password does not match" }, ResponseCode.USERNAME_PASSWORD_INCORRECT, HttpStatusCode.UnprocessableEntity);
                    _log.Warning("ChangePassword", "Change password Failed, Wrong old-password!");
                    await _ActivityLog.Error(ActivityTypes.UPDATE, $"user password change failed, Wrong old-password! : user - {user.username}", request.Auth.Username);
                    return response;
                }

                user.password = SupportUtils.CreateMD5(request.new_password);
                user.resetpw = 0;

                await _dbContext.SaveChangesAsync();

                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = "Password Reset Successful" }, ResponseCode.COMPLETED_SUCCESSFULLY, HttpStatusCode.OK);
                _log.Info("ChangePassword", "Change password Successful");
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"user password changed : user - {user.username}", request.Auth.Username);
                return resp;
            }
            catch (Exception ex)
            {
                BaseResponse resp = BaseResponse.GenerateResponse(new { msg = ex.Message }, ResponseCode.SERVER_ERROR, HttpStatusCode.InternalServerError);
                _log.Info("Exception", ex);
                return resp;
            }
        }
    }
}
