/*
 * Branch creation and editing go through an approval step: Create and Edit do not change a
 * branch's data directly but store a pending ChangeRequest whose new_record holds the proposed
 * Branch as JSON. Approval later reads that JSON and either writes it to Branches or marks the
 * request rejected. The branch's locked field is state shared between Edit and Approval: Edit sets
 * it to 1 when it files an update, and Approval sets it back to 0 when that update is approved or
 * rejected. List returns all branches together with the pending branch requests the caller may act
 * on.
 */
namespace WelreRix.Services.Backend;
using ApplicationCore.Common;
using WelreRix.Persistance;

using Logger_.NET_;
using WelreRix.Models.Backend;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Requests.Backend;
using WelreRix.Responses.Backend;
using System.Net;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;



/// <summary>
/// Every public method reports its outcome as a BaseResponse; Create and Edit also turn any
/// exception into a 500 response with code Error1, while Approval, GetBranchForEdit and List let
/// exceptions propagate.
/// </summary>
class BranchService : IBranchService
{
    /// <summary>
    /// This is written as the type of every change request this service files and is used to filter
    /// the one Approval loads, so requests of other modules are reported here as not found.
    /// </summary>
    private readonly string _Module = BackendModules.BRANCH;

    private IActivityLogService _ActivityLog;
    private IApplicationDBContext _dbContext;
    private Log _log;

    public BranchService(IActivityLogService activityLog, IApplicationDBContext dBContext, Log log)
    {
        _ActivityLog = activityLog;
        _dbContext = dBContext;
        this._log = log;
    }

    /// <summary>
    /// Checks run in this order: the request must exist for this module, the approver must not be
    /// its requester unless a super admin, it must still be pending, and then actionTaken picks
    /// approve or reject. Each failure returns 422 with its own code (Failed1 through Failed5) and
    /// changes nothing.
    /// </summary>
    public async Task<BaseResponse> Approval(ApprovalRequest request)
    {
        var changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

        // Because this check comes before the pending check, the requester gets "Same user
        // detected" even for a request that was already decided.
        if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
        {
            return BaseResponse.GenerateResponse(new { message = "Same user detected" }, ResponseCode.Failed1, System.Net.HttpStatusCode.UnprocessableEntity);
        }
        else if (changeRequest != null)
        {
            if (changeRequest.auth_action != AuthActions.PENDING)
            {
                return BaseResponse.GenerateResponse(new { message = @"This request has already been Approved/Rejected" }, ResponseCode.Failed2, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            else
            {
                // For UPDATE requests the JSON was built from the stored branch in Edit, so it
                // carries that branch's id, which the steps below use to find the live row.
                var branch = JsonConvert.DeserializeObject<Branch>(changeRequest.new_record);
                // actionTaken must be exactly "approve" or "reject", compared case-sensitively;
                // any other value returns Failed4 and leaves the request pending.
                if (request.actionTaken == "approve")
                {
                    if (changeRequest.pending_action == PendingActions.CREATE)
                    {
                        // The code is checked again here because Create's check ran when the
                        // request was filed, and another branch with the same code may have been
                        // approved since.
                        if (_dbContext.Branches.Any(x => x.branch_code == branch.branch_code))
                        {
                            return BaseResponse.GenerateResponse(new { message = @"Branch code already exists" }, ResponseCode.Failed1, System.Net.HttpStatusCode.UnprocessableEntity);
                        }
                        // The new branch and the change request's approved status are written by
                        // the single SaveChangesAsync call below.
                        _dbContext.Branches.Add(branch);

                        var changeReq = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeReq.auth_action = AuthActions.APPROVED;
                        // authenticated_by records the approver next to requested_by, which the
                        // same-user check above compares against.
                        changeReq.authenticated_by = request.Auth.Username;
                        await _dbContext.SaveChangesAsync();
                        BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Request approved successfully" }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
                        // This block only runs on approve, so the ternary yields "approved"; the
                        // text reads like "a branch with pending action <action>, approved
                        // successfully : branch - <code>".
                        string message = "a branch with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully" + " : " + @"branch" + " - " + branch.branch_code;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, message, request.Auth.Username);
                        return response;

                    }
                    else if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Only code, name, address and disabled are copied from the request's JSON
                        // onto the live row; any other stored fields keep their current values.
                        var currentBranch = _dbContext.Branches.Find(branch.id);
                        currentBranch.branch_code = branch.branch_code;
                        currentBranch.branch_name = branch.branch_name;
                        currentBranch.address = branch.address;
                        currentBranch.disabled = branch.disabled;
                        // Clearing locked releases the hold that Edit set, so the branch can be
                        // edited again.
                        currentBranch.locked = 0;

                        var changeReq = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeReq.auth_action = AuthActions.APPROVED;
                        changeReq.authenticated_by = request.Auth.Username;

                        await _dbContext.SaveChangesAsync();
                        BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Request approved successfully" }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
                        string message = "a branch with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully" + " : " + @"branch" + " - " + branch.branch_code;
                        await _ActivityLog.Info(ActivityTypes.APPROVE, message, request.Auth.Username);
                        return response;

                    }
                    else
                    {
                        // Any pending action other than CREATE or UPDATE is refused and the
                        // request stays pending.
                        return BaseResponse.GenerateResponse(new { message = @"Invalid change request type" }, ResponseCode.Failed3, System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (request.actionTaken == "reject")
                {
                    var changeReq = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeReq.auth_action = AuthActions.REJECTED;
                    changeReq.authenticated_by = request.Auth.Username;

                    // Only UPDATE requests lock a live row; a rejected CREATE has no row to
                    // unlock.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        var currentBranch = _dbContext.Branches.Find(branch.id);
                        currentBranch.locked = 0;
                    }

                    await _dbContext.SaveChangesAsync();
                    BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Request rejected successfully" }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
                    // Reached only on reject, so the ternary yields "rejected".
                    string message = "a branch with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully" + " : " + @"branch" + " - " + branch.branch_code;
                    await _ActivityLog.Info(ActivityTypes.REJECT, message, request.Auth.Username);
                    return response;
                }
                else
                {
                    return BaseResponse.GenerateResponse(new { message = @"Unrecognized action" }, ResponseCode.Failed4, System.Net.HttpStatusCode.UnprocessableEntity);
                }


            }
        }
        else 
        {
            // This covers both an unknown id and an id that belongs to another module's change
            // request.
            return BaseResponse.GenerateResponse(new { message = @"Change request not found" }, ResponseCode.Failed5, System.Net.HttpStatusCode.UnprocessableEntity);
        }
    }

    /// <summary>
    /// Builds a Branch from the request but stores it only as JSON in a pending change request;
    /// nothing is added to Branches until Approval approves it.
    /// </summary>
    public async Task<BaseResponse> Create(BranchCreateRequest request)
    {
        try
        {
            Branch branch = new Branch();
            branch.branch_code = request.branch_code;
            branch.branch_name = request.branch_name;
            branch.address = request.address;
            branch.disabled = request.disabled;

            // This duplicate check only looks at saved branches. Pending CREATE requests are not
            // searched, so two requests with the same code can both be filed; approval checks the
            // code again.
            if (_dbContext.Branches.Any(x => x.branch_code == request.branch_code))
            {
                BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Branch code already exists" }, ResponseCode.Failed1, System.Net.HttpStatusCode.UnprocessableEntity);
                _log.Warning("CreateBranch", "Branch code already exists", false);
                return response;
            }
            else
            {
                ChangeRequest changeRequest = new ChangeRequest();
                changeRequest.type = _Module;
                changeRequest.pending_action = PendingActions.CREATE;
                changeRequest.auth_action = AuthActions.PENDING;
                changeRequest.new_record = JsonConvert.SerializeObject(branch);
                // requested_by is later compared by Approval to block self-approval and by List to
                // hide the caller's own requests.
                changeRequest.requested_branch_code = request.Auth.Branch;
                changeRequest.requested_by = request.Auth.Username;

                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();

                BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Branch sent for approval" }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
                _log.Info("CreateBranch", "Branch sent for approval", false);
                await _ActivityLog.Warning(ActivityTypes.CREATE, "branch create request : " + @"branch" + " - " + request.branch_code, request.Auth.Username);
                return response;
            }



        }
        catch (Exception ex)
        {
            // The exception's message text is returned to the client in the response body.
            BaseResponse response = BaseResponse.GenerateResponse(new { message = ex.Message }, ResponseCode.Error1, System.Net.HttpStatusCode.InternalServerError);
            _log.Info("Exception", ex, false);

            return response;
        }
    }

    /// <summary>
    /// Looks the branch up by primary key; a missing id gives 422 Failed1, and otherwise the stored
    /// entity is returned as it is, including its locked value.
    /// </summary>
    public async Task<BaseResponse> GetBranchForEdit(GetItemForEditRequest request)
    {

        var branch = _dbContext.Branches.Find(request.Id);

        if (branch == null)
        {
            return BaseResponse.GenerateResponse(new { message = @"Branch not found" }, ResponseCode.Failed1, System.Net.HttpStatusCode.UnprocessableEntity);
        }
        else
        {
            await _ActivityLog.Info(ActivityTypes.VIEW, "get branch for edit request: " + @"role" + " - " + branch.branch_code, request.Auth.Username);
            return BaseResponse.GenerateResponse(new { message = @"Success", branch = branch }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }
    }

    /// <summary>
    /// Files an UPDATE change request that holds the branch before and after the request's values
    /// are applied, and locks the live row until Approval handles it.
    /// </summary>
    public async Task<BaseResponse> Edit(BranchEditRequest request)
    {
        try
        {
            Branch branch = new Branch();

            Branch storedBranch = _dbContext.Branches.Find(request.id);
            // original_record is serialized from this first Clone result, while the request's
            // values are written to the second Clone result instead of storedBranch.
            Branch originalBranch = (Branch)storedBranch.Clone();
            branch = (Branch)storedBranch.Clone();

            branch.branch_code = request.branch_code;
            branch.branch_name = request.branch_name;
            branch.address = request.address;
            branch.disabled = request.disabled;



            // locked is 1 while an earlier update to this branch is still pending, so only one
            // update request per branch can be pending at a time.
            if (branch.locked == 1)
            {
                BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Pending change request for Branch '" + originalBranch.branch_code + "' exists" }, ResponseCode.Failed1, System.Net.HttpStatusCode.UnprocessableEntity);
                _log.Warning("EditBranch", @"Pending change request for Branch '" + originalBranch.branch_code + "' exists", false);
                return response;
            }
            else if (_dbContext.Branches.Any(b => b.id != request.id && b.branch_code == request.branch_code))
            {
                BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Branch code '" + request.branch_code + "' already exists" }, ResponseCode.Failed2, System.Net.HttpStatusCode.UnprocessableEntity);
                _log.Warning("EditBranch", "Branch code already exists", false);
                return response;
            }
            else
            {
                ChangeRequest changeRequest = new ChangeRequest();
                changeRequest.type = _Module;
                changeRequest.pending_action = PendingActions.UPDATE;
                changeRequest.auth_action = AuthActions.PENDING;
                changeRequest.original_record = JsonConvert.SerializeObject(originalBranch);
                changeRequest.new_record = JsonConvert.SerializeObject(branch);
                changeRequest.requested_branch_code = request.Auth.Branch;
                changeRequest.requested_by = request.Auth.Username;

                _dbContext.ChangeRequests.Add(changeRequest);

                // The lock and the new change request are saved by the same SaveChangesAsync call.
                var currentBranch = _dbContext.Branches.Find(request.id);
                currentBranch.locked = 1;


                await _dbContext.SaveChangesAsync();

                BaseResponse response = BaseResponse.GenerateResponse(new { message = @"Branch sent for approval" }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
                _log.Info("EditBranch", "Sent for approval", false);
                await _ActivityLog.Warning(ActivityTypes.UPDATE, "branch edit request : " + @"branch" + " - " + branch.branch_code, request.Auth.Username);
                return response;
            }



        }
        catch (Exception ex)
        {
            BaseResponse response = BaseResponse.GenerateResponse(new { message = ex.Message }, ResponseCode.Error1, System.Net.HttpStatusCode.InternalServerError);
            _log.Info("Exception", ex, false);

            return response;
        }
    }

    /// <summary>
    /// Loads every branch, plus the pending branch change requests; for users who are not super
    /// admins, requests they filed themselves are left out, matching Approval's rule that they
    /// cannot approve them.
    /// </summary>
    public async Task<BaseResponse> List(BaseRequest request)
    {
        List<Branch> branches = _dbContext.Branches.ToList();
        List<ChangeRequest> changeRequests;
        if (request.Auth.IsSuperAdmin())
        {
            changeRequests = _dbContext.ChangeRequests.Where(cr => cr.type == BackendModules.BRANCH).Where(cr => cr.auth_action == AuthActions.PENDING).ToList();
        }
        else
        {
            changeRequests = _dbContext.ChangeRequests.Where(cr => cr.type == BackendModules.BRANCH).Where(cr => cr.auth_action == AuthActions.PENDING).Where(cr => cr.requested_by != request.Auth.Username).ToList();
        }

        // Both lists are handed to BranchListResponse together with the Success code and a 200
        // status.
        BranchListResponse response = new BranchListResponse(branches, changeRequests, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        await _ActivityLog.Info(ActivityTypes.VIEW, "view branches list", request.Auth.Username);
        return response;
    }
}
