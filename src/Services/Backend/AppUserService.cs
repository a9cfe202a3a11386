/*
 * Backs the back-office screens for mobile users: listing them, listing those on hold, and a
 * maker-checker flow for disabling or holding one. EnableDisable and holdAppUser do not change the
 * user's disabled or hold fields directly. Instead they set locked to 1 on the row and store a
 * PENDING ChangeRequest whose new_record JSON holds the wanted values. Approval later reads that
 * JSON, writes the fields on approve, and sets locked back to 0 on either approve or reject. List
 * returns the pending requests alongside the users so a checker can act on them, hiding a
 * non-super-admin's own requests, which Approval would refuse anyway.
 */
using WelreRix.Models;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Responses.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using Logger_.NET_;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace WelreRix.Services.Backend
{
    public class AppUserService : IAppUserService
    {
        private IApplicationDBContext _dbContext;
        private IActivityLogService _ActivityLog;
        private Log _log;
        /// <summary>
        /// Every ChangeRequest this service writes is tagged with this value, and every
        /// ChangeRequest query here filters on it, so requests of other modules are never listed or
        /// approved through this service.
        /// </summary>
        private readonly string _Module = BackendModules.APPUSER;

        public AppUserService(IApplicationDBContext dBContext,IActivityLogService activityLog,Log log)
        {
            _dbContext = dBContext;
            _ActivityLog = activityLog;
            _log = log;
        }

        public async Task<BaseResponse> List(AppUserListRequest request)
        {
            // The whole MobileUsers table is loaded; the country, uid and count filters below then
            // run in memory.
            List<MobileUser> mobileUsers = await _dbContext.MobileUsers.ToListAsync();
            if (!string.IsNullOrEmpty(request.countryCode))
            {
                // Country must match exactly, case included.
                mobileUsers = mobileUsers.Where(x => x.country == request.countryCode).ToList();
            }
            if (!string.IsNullOrEmpty(request.uid))
            {
                // Case-insensitive substring match, e.g. a filter of "ab" keeps a uid of "XABY".
                mobileUsers = mobileUsers.Where(x => x.uid.ToLower().Contains(request.uid.ToLower())).ToList();
            }
            // The cap applies after the filters: with fetchCount 10 and 25 matches the first 10
            // are kept, and a zero or negative count gives an empty list.
            mobileUsers = mobileUsers.Take(request.fetchCount).ToList();

            List<ChangeRequest> changeRequests;
            // Super admins see every pending request of this module, their own included; others
            // see only requests made by other users, which matches the same-user refusal in
            // Approval.
            if (request.Auth.IsSuperAdmin())
            {
                changeRequests = _dbContext.ChangeRequests
                    .Where(cr => cr.type == _Module)
                    .Where(cr => cr.auth_action == AuthActions.PENDING)
                    .ToList();
            }
            else
            {
                changeRequests = _dbContext.ChangeRequests
                .Where(cr => cr.type == _Module)
                .Where(cr => cr.auth_action == AuthActions.PENDING)
                .Where(cr => cr.requested_by != request.Auth.Username)
                .ToList();
            }

            // All countries are returned regardless of the countryCode filter.
            List<Country> countries = _dbContext.Countries.ToList();

            return new AppUserListResponse(
                mobileUsers,
                changeRequests,
                countries,
                ResponseCode.SUCCESS,
                System.Net.HttpStatusCode.OK
            );
        }

        public async Task<BaseResponse> EnableDisable(AppUserEnableDisableRequest request)
        {
            try
            {
                MobileUser mobileUser = new();
                // If no user has this id, Find returns null, the next line throws, and the catch
                // returns FAILED with status 500.
                mobileUser = _dbContext.MobileUsers.Find(request.Id);
                // The lock is saved in its own SaveChangesAsync before the change request is
                // built, so it is already stored if a later step throws; only Approval sets it
                // back to 0.
                mobileUser.locked = 1;
                await _dbContext.SaveChangesAsync();

                MobileUser original_record = (MobileUser)mobileUser.Clone();
                mobileUser = (MobileUser)mobileUser.Clone();
                // The requested disabled value (1 when Disable is true, else 0) goes only into the
                // new_record JSON; Approval is what applies it to the row.
                mobileUser.disabled = request.Disable ? 1 : 0;

                // Create a changeRequest
                ChangeRequest changeRequest = new ChangeRequest()
                {
                    type = _Module,

                    pending_action = PendingActions.UPDATE,
                    auth_action = AuthActions.PENDING,

                    original_record = JsonConvert.SerializeObject(original_record),
                    new_record = JsonConvert.SerializeObject(mobileUser),

                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };

                // Saved as PENDING under this module, so it appears in List and can be acted on by
                // Approval.
                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();
                _log.Info("DisableMobileUser", "Sent for approval");
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"mobileUser disable request : uid - {mobileUser.uid}", request.Auth.Username);

                return BaseResponse.GenerateResponse(
                    new StringResponse("Sent for approval"),
                    ResponseCode.SUCCESS,
                    System.Net.HttpStatusCode.OK
                );
            }
            catch (Exception ex)
            {
                // Any failure, including a missing user, is logged and its message is returned in
                // the response body.
                _log.Info("Exception", ex);
                return BaseResponse.GenerateResponse(
                    new StringResponse(ex.Message),
                    ResponseCode.FAILED,
                    System.Net.HttpStatusCode.InternalServerError
                );
            }
        }
        /// <summary>
        /// Checks run in order: a non-super-admin may not act on a request they made, a request
        /// that is no longer PENDING is refused, then actionTaken must be exactly "approve" or
        /// "reject", compared case-sensitively. An unknown id, or an id belonging to another
        /// module, gives CHANGE_REQUEST_NOT_FOUND.
        /// </summary>
        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            ChangeRequest changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();
            if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
            {
                return BaseResponse.GenerateResponse(
                    new StringResponse("Same user detected"),
                    ResponseCode.SAME_USER_DETECTED,
                    System.Net.HttpStatusCode.UnprocessableEntity
                );
            }
            if (changeRequest != null)
            {
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    return BaseResponse.GenerateResponse(
                        new StringResponse("This request has already been Approved/Rejected"),
                        ResponseCode.REQUEST_ALREADY_APPROVED,
                        System.Net.HttpStatusCode.UnprocessableEntity
                    );
                }
                // new_record is the JSON written by EnableDisable or holdAppUser; its id points
                // back at the user row.
                MobileUser mobileUser = JsonConvert.DeserializeObject<MobileUser>(changeRequest.new_record);

                if (request.actionTaken == "approve")
                {
                    //Update entry
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Disable and hold requests both come through this one UPDATE path, so
                        // disabled, hold and hold_description are all written from new_record
                        // whichever kind the request was. There is no try/catch here, so if the
                        // user row is missing, the exception leaves the method.
                        MobileUser mobileUserInDb = _dbContext.MobileUsers.Find(mobileUser.id);
                        mobileUserInDb.disabled = mobileUser.disabled;
                        mobileUserInDb.hold = mobileUser.hold;
                        mobileUserInDb.hold_description = mobileUser.hold_description;
                        // Clears the lock set when the request was raised, releasing the row.
                        mobileUserInDb.locked = 0;

                        ChangeRequest changeRequestInDb = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestInDb.auth_action = AuthActions.APPROVED;
                        changeRequestInDb.authenticated_by = request.Auth.Username;

                        // One save commits the user fields and the APPROVED status together.
                        await _dbContext.SaveChangesAsync();

                        string description = $"A MobileUser with pending action {changeRequest.pending_action}, {((request.actionTaken == "approve") ? "approved" : "rejected")} successfully : uid - {mobileUser.uid}";
                        await _ActivityLog.Info(ActivityTypes.APPROVE, description, request.Auth.Username);

                        return BaseResponse.GenerateResponse(
                            new StringResponse("Request approved successfully"),
                            ResponseCode.SUCCESS,
                            System.Net.HttpStatusCode.OK
                        );
                    }
                    else
                    {
                        // Any pending_action other than UPDATE is refused without changes, and the
                        // request stays PENDING.
                        return BaseResponse.GenerateResponse(new StringResponse("Invalid change request type"), ResponseCode.INVALID_CHANGE_REQUEST_TYPE, System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (request.actionTaken == "reject")
                {
                    ChangeRequest changeRequestInDb = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestInDb.auth_action = AuthActions.REJECTED;
                    changeRequestInDb.authenticated_by = request.Auth.Username;

                    // Rejection leaves disabled and hold untouched and only releases the lock.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        _dbContext.MobileUsers.Find(mobileUser.id).locked = 0;
                    }

                    // The status, the checker's name and the unlock are committed in one save.
                    await _dbContext.SaveChangesAsync();
                    string description = $"a MobileUser with pending action {changeRequest.pending_action}, {((request.actionTaken == "approve") ? "approved" : "rejected")} successfully : uid - {mobileUser.uid}";
                    await _ActivityLog.Info(ActivityTypes.REJECT, description, request.Auth.Username);

                    return BaseResponse.GenerateResponse(
                        new StringResponse("Request rejected successfully"),
                        ResponseCode.SUCCESS,
                        System.Net.HttpStatusCode.OK
                    );
                }
                else
                {
                    // Nothing is changed and the request stays PENDING.
                    return BaseResponse.GenerateResponse(new StringResponse("Unrecognized action"), ResponseCode.UNACCEPTABLE, System.Net.HttpStatusCode.UnprocessableEntity);
                }
            }
            return BaseResponse.GenerateResponse(new StringResponse("Change request not found"), ResponseCode.CHANGE_REQUEST_NOT_FOUND, System.Net.HttpStatusCode.UnprocessableEntity);
        }
        /// <summary>
        /// Same flow as EnableDisable, but new_record carries hold (1 when request.Hold is true,
        /// else 0) and the hold description.
        /// </summary>
        public async Task<BaseResponse> holdAppUser(AppUserHoldRequest request)
        {
            try
            {
                MobileUser mobileUser = new();
                mobileUser = _dbContext.MobileUsers.Find(request.Id);
                mobileUser.locked = 1;
                await _dbContext.SaveChangesAsync();

                MobileUser original_record = (MobileUser)mobileUser.Clone();
                mobileUser = (MobileUser)mobileUser.Clone();
                mobileUser.hold = request.Hold ? 1 : 0;
                // The description is taken as given whether Hold is true or false.
                mobileUser.hold_description = request.description;

                // Create a changeRequest
                ChangeRequest changeRequest = new ChangeRequest()
                {
                    type = _Module,

                    pending_action = PendingActions.UPDATE,
                    auth_action = AuthActions.PENDING,

                    original_record = JsonConvert.SerializeObject(original_record),
                    new_record = JsonConvert.SerializeObject(mobileUser),

                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };
                // Queued as PENDING under this module, so Approval's UPDATE path later copies hold
                // and hold_description onto the row.
                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();
                _log.Info("DisableMobileUser", "Sent for approval");
                await _ActivityLog.Warning(ActivityTypes.UPDATE, $"mobileUser hold request : uid - {mobileUser.uid}", request.Auth.Username);

                return BaseResponse.GenerateResponse(
                    new StringResponse("Sent for approval"),
                    ResponseCode.SUCCESS,
                    System.Net.HttpStatusCode.OK
                );
            }
            catch (Exception ex)
            {
                _log.Info("Exception", ex);
                return BaseResponse.GenerateResponse(
                    new StringResponse(ex.Message),
                    ResponseCode.FAILED,
                    System.Net.HttpStatusCode.InternalServerError
                );
            }
        }
        public async Task<BaseResponse> GETHoldUserList(GetHoldUserRequest request)
        {
            // Unlike List, the hold == 1 filter runs in the database query. The country, uid and
            // count filters then apply in memory as in List, and no change requests are returned.
            List<MobileUser> mobileUsers = await _dbContext.MobileUsers.Where(x => x.hold == 1).ToListAsync();
            if (!string.IsNullOrEmpty(request.countryCode))
            {
                mobileUsers = mobileUsers.Where(x => x.country == request.countryCode).ToList();
            }
            if (!string.IsNullOrEmpty(request.uid))
            {
                mobileUsers = mobileUsers.Where(x => x.uid.ToLower().Contains(request.uid.ToLower())).ToList();
            }
            mobileUsers = mobileUsers.Take(request.fetchCount).ToList();

            // All countries are returned regardless of the countryCode filter.
            List<Country> countries = _dbContext.Countries.ToList();

            return new GetHoldUserResponse(
                mobileUsers,
                countries,
                ResponseCode.SUCCESS,
                System.Net.HttpStatusCode.OK
            );
        }
    }
}
