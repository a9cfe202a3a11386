/*
 * Answers mobile clients' version checks and runs a request-then-approve workflow for the list of
 * app versions. CheckVersion reads enabled MobileAppVersions rows for the client's platform that
 * were created at or after the client's own version, and reports whether any of them forces an
 * update. Create never writes a version directly. It stores the new record as JSON in a pending
 * ChangeRequest, and Approval later inserts it or applies an update, or else rejects it. List
 * returns every version together with the pending requests the caller may act on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;
using WelreRix.Services.Backend;
using Microsoft.AspNetCore.Mvc;
using Logger_.NET_;
using WelreRix.Models.Backend;
using Newtonsoft.Json;
using WelreRix.Models.Mobile;
using ApplicationCore.Common.Data;
using WelreRix.Responses.Backend;
using WelreRix.Requests.Backend;

namespace WelreRix.Services.Mobile
{
    internal class AppVersionService : IAppVersionService
    {
        IActivityLogService _ActivityLog;
        IApplicationDBContext _dbContext;
        Logger_.NET_.Log _log;
        /// <summary>
        /// Tags change requests so that List and Approval only see requests raised by this service.
        /// </summary>
        private readonly string _Module = BackendModules.APPVERSION;
        public AppVersionService(IActivityLogService activityLog, IApplicationDBContext dBContext, Logger_.NET_.Log log)
        {
            _ActivityLog = activityLog;
            _dbContext = dBContext;
            _log = log;
        }

        public async Task<BaseResponse> CheckVersion(MobileVersionCheckRequest request)
        {

            // Holds the platform matches in the order the query yielded them; the version reported
            // for a forced update is the last element of this list.
            List<MobileAppVersion> updatedVersion = new List<MobileAppVersion>();

            MobileAppVersion existingMobileAppVersion = null;
            DateTime fromDate = DateTime.MinValue;
            Boolean force_update = false;
            // Defaults to the client's own version, so a response without a forced update echoes
            // that version back.
            String latestAppVersion = request.version;

            //find current version for specified platform
            existingMobileAppVersion = _dbContext.MobileAppVersions.Where(x => x.disabled == 0).ToList().Where(x => x.platforms.Any(b => b == request.platform) && x.version == request.version).FirstOrDefault();

            // With no match (a version not listed for the platform), fromDate stays
            // DateTime.MinValue, so every enabled row of the platform is scanned.
            if (existingMobileAppVersion != null)
            {
                // Because the scan below uses >=, the client's own row is included too, so its own
                // force_update flag counts. Example: with rows 1.2 (created T, force 0) and 1.3
                // (created T+1, force 1), a 1.2 client gets force_update true.
                fromDate = existingMobileAppVersion.created_at;
            }


            //Find all updated versions for specified platform
            foreach (MobileAppVersion mobileAppVersion in _dbContext.MobileAppVersions.Where(x => x.disabled == 0).Where(x => x.created_at >= fromDate).ToList())
            {
                // The platform filter runs in memory after ToList, matching the test used to find
                // the client's row.
                if (mobileAppVersion.platforms.Contains(request.platform))
                {
                    updatedVersion.Add(mobileAppVersion);
                }


            }

            // A single forced row among the matches is enough to set the flag; the loop has no
            // early exit and reads them all.
            foreach (MobileAppVersion mobileAppVersion in updatedVersion)
            {
                if (mobileAppVersion.force_update == 1)
                {
                    force_update = true;
                }
            }

            // The flag is only set from elements of updatedVersion, so the list is non-empty here
            // and Last() has an element to return.
            if (force_update)
            {
                latestAppVersion = updatedVersion.Last().version;
            }
            return await BaseResponse.GenerateResponseAsync(new { force_update, latestAppVersion }, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);
        }

        public async Task<BaseResponse> List(BaseRequest request)
        {
            // Includes disabled rows, unlike CheckVersion, ordered newest first.
            var versionsRaw = _dbContext.MobileAppVersions.OrderByDescending(x => x.created_at).ToList();
            List<ChangeRequest> changeRequestBlock;
            // Super admins see every pending request, including their own; others see only
            // requests raised by someone else, which matches the self-approval block in Approval.
            if (request.Auth.IsSuperAdmin())
            {
                changeRequestBlock = _dbContext.ChangeRequests.Where(cr => cr.type == _Module && cr.auth_action == AuthActions.PENDING).OrderByDescending(x => x.created_at).ToList();
            }
            else
            {
                changeRequestBlock = _dbContext.ChangeRequests.Where(cr => cr.type == _Module && cr.auth_action == AuthActions.PENDING && cr.requested_by != request.Auth.Username).OrderByDescending(x => x.created_at).ToList();
            }

            AppVersionListResponse response = new AppVersionListResponse(versionsRaw, changeRequestBlock, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);
            await _ActivityLog.Info(ActivityTypes.VIEW, "view app versions list", request.Auth.Username);
            return response;
        }

        public async Task<BaseResponse> Create(AppVersionCreateRequest request)
        {
            try
            {
                MobileAppVersion appversion = new MobileAppVersion();
                appversion.version = request.AppVersion;
                appversion.platforms = request.Platforms;
                appversion.force_update = request.ForceUpdate;

                // Only saved versions are checked, on the version string alone and for any
                // platform; requests still pending are not consulted.
                if (_dbContext.MobileAppVersions.Any(x => x.version == appversion.version))
                {
                    _log.Warning("CreateMobileAppVersion", "App version already exists");
                    return BaseResponse.GenerateResponse(new { Message = "App version already exists" }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
                }

                //create as pending auth


                ChangeRequest change_request = new ChangeRequest();
                change_request.type = _Module;
                change_request.pending_action = PendingActions.CREATE;
                change_request.auth_action = AuthActions.PENDING;
                // Approval deserializes this JSON back into a MobileAppVersion, so the fields set
                // above are exactly what an approved create inserts.
                change_request.new_record = JsonConvert.SerializeObject(appversion);
                change_request.requested_branch_code = request.Auth.Branch;
                change_request.requested_by = request.Auth.Username;
                _dbContext.ChangeRequests.Add(change_request);
                // This save persists only the change request; no MobileAppVersions row exists
                // until approval.
                await _dbContext.SaveChangesAsync();
                _log.Info("CreateMobileAppVersion", "App version sent for approval");
                await _ActivityLog.Warning(ActivityTypes.CREATE, "App version create request : version - " + request.AppVersion, request.Auth.Username);
                return BaseResponse.GenerateResponse(new { Message = "App version sent for approval" }, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                // Any exception, including a failed save, is turned into a 500 response carrying
                // the exception message.
                _log.Info("Exception", ex);
                return BaseResponse.GenerateResponse(new { Message = ex.Message }, ResponseCode.INTERNAL_ERROR, HttpStatusCode.InternalServerError);
            }
        }

        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            // The lookup is limited to this module's type, so an id belonging to another module's
            // request is reported as not found.
            ChangeRequest? changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

            // Non-super-admins cannot decide their own requests; the null check lets a missing
            // request fall through to the not-found reply.
            if (!request.Auth.IsSuperAdmin() && changeRequest != null && changeRequest.requested_by == request.Auth.Username)
            {
                return BaseResponse.GenerateResponse(new { Message = "Same user detected" }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
            }
            if (changeRequest != null)
            {
                // Only a pending request can be decided, so a second approve or reject of the same
                // request is refused.
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    return BaseResponse.GenerateResponse(new { Message = "This request has already been Approved/Rejected" }, ResponseCode.VALIDATION_ERROR_DUPLICATE, HttpStatusCode.UnprocessableEntity);
                }

                // The record is deserialized before branching because the reject path also needs
                // it, both for the audit text and for the target id of an update.
                MobileAppVersion appversion = JsonConvert.DeserializeObject<MobileAppVersion>(changeRequest.new_record);
                if (request.actionTaken == "approve")
                {

                    //execute the change
                    if (changeRequest.pending_action == PendingActions.CREATE)
                    {
                        // Inserts the record built in Create. The approval mark is written by a
                        // separate second save.
                        _dbContext.MobileAppVersions.Add(appversion);
                        await _dbContext.SaveChangesAsync();


                        //update change request
                        ChangeRequest? tempChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                        tempChangeRequest.auth_action = AuthActions.APPROVED;
                        tempChangeRequest.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();

                        var auditLog = "App version with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : version - " + appversion.version;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, auditLog, request.Auth.Username);
                        return BaseResponse.GenerateResponse(new { Message = "Request approved successfully" }, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);
                    }
                    else if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // For updates, new_record carries the id of the target row, which is
                        // overwritten field by field and saved in one call together with the
                        // approval mark.
                        MobileAppVersion? appversionTobeUpdated = _dbContext.MobileAppVersions.Find(appversion.id);
                        appversionTobeUpdated.version = appversion.version;
                        appversionTobeUpdated.platforms = appversion.platforms;
                        appversionTobeUpdated.force_update = appversion.force_update;
                        // Clearing locked releases the row once the pending update has been
                        // applied.
                        appversionTobeUpdated.locked = 0;
                        ChangeRequest? tempChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                        tempChangeRequest.auth_action = AuthActions.APPROVED;
                        tempChangeRequest.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();

                        var auditLog = "App version with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : version - " + appversion.version;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, auditLog, request.Auth.Username);
                        return BaseResponse.GenerateResponse(new { Message = "Request approved successfully" }, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);
                    }

                    // Reached when the pending action is neither CREATE nor UPDATE; the request
                    // stays pending.
                    return BaseResponse.GenerateResponse(new { Message = "Invalid request type" }, ResponseCode.VALIDATION_ERROR_INVALID_TYPE, HttpStatusCode.UnprocessableEntity);



                }
                else if (request.actionTaken == "reject")
                {
                    ChangeRequest? tempChangeRequest = _dbContext.ChangeRequests.Find(changeRequest.id);
                    tempChangeRequest.auth_action = AuthActions.REJECTED;
                    tempChangeRequest.authenticated_by = request.Auth.Username;
                    // Rejecting an update also clears locked on the target row; a rejected create
                    // has no row to touch.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {

                        MobileAppVersion? appversionTobeUpdated = _dbContext.MobileAppVersions.Find(appversion.id);
                        appversionTobeUpdated.locked = 0;
                    }
                    // One save commits the rejection mark together with any unlock.
                    await _dbContext.SaveChangesAsync();
                    // On this path the conditional always yields "rejected".
                    var auditLog = "App version with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : version - " + appversion.version;
                    await _ActivityLog.Info(ActivityTypes.REJECT, auditLog, request.Auth.Username);
                    return BaseResponse.GenerateResponse(new { Message = "Request rejected successfully" }, ResponseCode.SUCCESSFUL, HttpStatusCode.OK);
                }
                else
                {
                    // actionTaken is compared exactly, so only the strings "approve" and "reject"
                    // in that case are accepted.
                    return BaseResponse.GenerateResponse(new { Message = "Unrecognized action" }, ResponseCode.VALIDATION_ERROR_INVALID_ACTION, HttpStatusCode.UnprocessableEntity);

                }
            }
            else
            {
                return BaseResponse.GenerateResponse(new { Message = "Change request not found" }, ResponseCode.VALIDATION_ERROR_NOT_FOUND, HttpStatusCode.UnprocessableEntity);
            }
        }
    }
}
