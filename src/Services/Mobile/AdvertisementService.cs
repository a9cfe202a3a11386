/*
 * Manages advertisements through an approval flow: Save and Edit never write advertisement fields
 * directly but store a ChangeRequest holding a JSON snapshot, and Approval later applies or
 * discards it. Edit sets locked = 1 on the live row, so a second edit is refused until Approval
 * clears the lock on approve or reject. Images arrive as base64 strings and are written under the
 * web root, at Images/Advertisement/{timestamp}/{n}.jpg, before the request is queued. List shows
 * advertisements together with pending requests, and GetAdvertisementByCountry serves the images
 * of active advertisements to mobile clients.
 */
using System.Threading.Tasks;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using WelreRix.Responses.Backend;
using WelreRix.Services.Backend;
using Logger_.NET_;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using System.Net;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using WelreRix.Responses.Mobile;

namespace WelreRix.Services.Mobile;

class AdvertisementService : IAdvertisementService
{
    private IActivityLogService _ActivityLog;
    private IApplicationDBContext _dbContext;
    private IWebHostEnvironment _hostingEnvironment;
    private Log _log;
    /// <summary>
    /// Tags every change request this class creates. Every ChangeRequest query here also filters on
    /// it, so requests of other modules are never listed or acted on.
    /// </summary>
    private readonly string _Module = BackendModules.ADVERTISEMENT;

    public AdvertisementService(IActivityLogService activityLog, IApplicationDBContext dBContext, IWebHostEnvironment hostEnvironment, Log log)
    {
        _ActivityLog = activityLog;
        _dbContext = dBContext;
        _hostingEnvironment = hostEnvironment;
        _log = log;
    }

    /// <summary>
    /// Returns every advertisement, newest created_at first, plus the pending change requests of
    /// this module.
    /// </summary>
    public async Task<BaseResponse> List(BaseRequest request)
    {
        List<Advertisement> response = _dbContext.Advertisements.OrderByDescending(x => x.created_at).ToList();
        List<ChangeRequest> pendingApprovals;
        // Non-super-admins do not see their own pending requests, matching Approval, which refuses
        // to let them act on a request they made.
        if (request.Auth.IsSuperAdmin())
            pendingApprovals = _dbContext.ChangeRequests
            .Where(cr => cr.type == _Module)
            .Where(cr => cr.auth_action == AuthActions.PENDING)
            .ToList();
        else
            pendingApprovals = _dbContext.ChangeRequests
            .Where(cr => cr.type == _Module)
            .Where(cr => cr.auth_action == AuthActions.PENDING)
            .Where(cr => cr.requested_by != request.Auth.Username)
            .ToList();

        AdvertisementListResponse body = new AdvertisementListResponse(response, pendingApprovals, ResponseCode.Success, HttpStatusCode.OK);
        await _ActivityLog.Info(ActivityTypes.VIEW, "view advertisement list", request.Auth.Username);
        return body;
    }

     /// <summary>
     /// Supplies the full country list for the create screen; the values chosen there end up in the
     /// advertisement's countries field.
     /// </summary>
     public async Task<BaseResponse> GetInitialCreateData(BaseRequest request)
    {
        List<Country> countries = _dbContext.Countries.ToList();

        await _ActivityLog.Info(ActivityTypes.VIEW, "Navigated to exchange house create", request.Auth.Username);
        return BaseResponse.GenerateResponse(
            new InitialCreateData<List<Country>>(countries),
            ResponseCode.Success, HttpStatusCode.OK);
    }

    /// <summary>
    /// Queues a CREATE request. No Advertisement row exists until Approval adds the deserialized
    /// new_record.
    /// </summary>
    public async Task<BaseResponse> Save(AdvertisementSaveRequest request)
    {
        Advertisement advertisement = new Advertisement();
        advertisement.title = request.title;
        advertisement.countries = request.countries;
        advertisement.valid_from = request.valid_from;
        advertisement.valid_to = request.valid_to;

        advertisement.images = new List<AddImage>();

        // One timestamp folder groups all images of this request. k follows the position in the
        // request even across skipped entries, so images [a, empty, c] are saved as 1.jpg and
        // 3.jpg.
        long timestamp = SupportUtils.GetCurrentTimestamp();
        var k = 1;

        string WebRootPath = _hostingEnvironment.WebRootPath;
        string t = $"Images/Advertisement/{timestamp}";

        foreach (var image in request.images)
        {
            // Empty image entries are dropped, but k still advances below.
            if(!string.IsNullOrEmpty(image.image)){
                AddImage temp = new AddImage();
                // The stored value is whatever SaveBase64AsImage returns, not the base64 data.
                // Edit later compares against this value.
                temp.image = SupportUtils.SaveBase64AsImage(image.image, WebRootPath, t, k + ".jpg");
                temp.link = image.link;
                advertisement.images.Add(temp);
            }
            k++;
        }
        
        advertisement.disabled = request.disabled;

        ChangeRequest changeRequest = new ChangeRequest();
        changeRequest.type = _Module;
        changeRequest.pending_action = PendingActions.CREATE;
        changeRequest.auth_action = AuthActions.PENDING;
        // The whole advertisement, images included, is serialized. Approval reads it back and adds
        // it as is.
        changeRequest.new_record = JsonConvert.SerializeObject(advertisement);
        changeRequest.requested_branch_code = request.Auth.Branch;
        changeRequest.requested_by = request.Auth.Username;

        _dbContext.ChangeRequests.Add(changeRequest);
        // Only the change request is saved here; the advertisement table is unchanged.
        await _dbContext.SaveChangesAsync();

        BaseResponse response = BaseResponse.GenerateResponse(new SuccessResponse("Advertisement sent for approval"), ResponseCode.Success, HttpStatusCode.OK);
        _log.Info("CreateAdvertisement", "Advertisement sent for approval");
        await _ActivityLog.Warning(ActivityTypes.CREATE, (("Advertisement create request : Advertisement - " + request.title)), request.Auth.Username);

        return response;
    }

    public async Task<BaseResponse> GetForEdit(GetItemForEditRequest request)
    {
        // Find looks up by primary key. A missing id gives an error response with
        // ResponseCode.RoleDoesNotExist.
        Advertisement? advertisement = _dbContext.Advertisements.Find(request.Id);
        if (advertisement == null)
        {
            return BaseResponse.GenerateResponse(new ErrorResponse("Advertisement not found"), ResponseCode.RoleDoesNotExist, HttpStatusCode.UnprocessableEntity);
        }
        await _ActivityLog.Info(ActivityTypes.VIEW, ("get advertisement for edit request: role - " + advertisement.title), request.Auth.Username);
        return BaseResponse.GenerateResponse(new AdvertisementGetForEditResponse(advertisement), ResponseCode.Success, HttpStatusCode.OK);
    }

    /// <summary>
    /// Builds a changed copy of the advertisement, stores it as an UPDATE change request and locks
    /// the live row.
    /// </summary>
    public async Task<BaseResponse> Edit(AdvertisementEditRequest request)
    {
        Advertisement? advertisement = _dbContext.Advertisements.Find(request.id) !;
        if (advertisement == null)
        {
            return BaseResponse.GenerateResponse(new ErrorResponse("Advertisement not found"), ResponseCode.RoleDoesNotExist, HttpStatusCode.UnprocessableEntity);
        }
        // A snapshot of the row before any change, later serialized as original_record.
        Advertisement originalAdvertisement = (Advertisement)advertisement.Clone();

        // These changes go to a second, untracked clone, so only the locked flag is saved; the new
        // values reach the table only through approval.
        advertisement = (Advertisement)advertisement.Clone();
        advertisement.title = request.title;
        advertisement.countries = request.countries;
        advertisement.valid_from = request.valid_from;
        advertisement.valid_to = request.valid_to;

        List<AddImage> selectedImages = new List<AddImage>();

        long timestamp = SupportUtils.GetCurrentTimestamp();
        var k = 1;

        string WebRootPath = _hostingEnvironment.WebRootPath;
        string t = $"Images/Advertisement/{timestamp}";

        foreach (var image in request.images)
        {
            // Empty entries are skipped but still consume a number, keeping file names aligned
            // with positions, as in Save.
            if (string.IsNullOrEmpty(image.image))
            {
                k++;
                continue;
            }

            // Check whether the provided image already belongs to the advertisement
            AddImage? providedImage = advertisement.images!.Where(x => x.image == image.image).FirstOrDefault();
            // An image is kept when the submitted string equals a stored image value. An unchanged
            // image is therefore sent back as its stored value, and the submitted object, with its
            // possibly new link, is kept. Any other string is treated as new base64 data and
            // saved.
            if (providedImage != null)
            {
                //If the image matches, keep the provided image
                selectedImages.Add(image);
            }
            else
            {
                //Else decode the image and save as a file and add into images list
                AddImage temp = new AddImage();
                temp.image = SupportUtils.SaveBase64AsImage(image.image, WebRootPath, t, k + ".jpg");
                temp.link = image.link;
                selectedImages.Add(temp);
            }
            k++;
        }

        // Stored images absent from the request are left out of the new record. This method
        // deletes no files.
        advertisement.images = selectedImages;
        advertisement.disabled = request.disabled;


        BaseResponse response;
        
        // A locked row already has an UPDATE request awaiting a decision, so at most one pending
        // edit exists per advertisement.
        if (advertisement.locked == 1)
        {
            response = BaseResponse.GenerateResponse(new ErrorResponse("Pending change request for Advertisement '" + originalAdvertisement.title + "' exists"),
                ResponseCode.PendingRequestExists, HttpStatusCode.UnprocessableEntity);

            _log.Warning("EditAdvertisement", "Pending change request for Advertisement '" + originalAdvertisement.title + "' exists");

            return response;
        }

        ChangeRequest changeRequest = new ChangeRequest();
        changeRequest.type = _Module;
        changeRequest.pending_action = PendingActions.UPDATE;
        changeRequest.auth_action = AuthActions.PENDING;
        // original_record keeps the pre-edit snapshot. Approval in this class reads only
        // new_record.
        changeRequest.original_record = JsonConvert.SerializeObject(originalAdvertisement);
        changeRequest.new_record = JsonConvert.SerializeObject(advertisement);
        changeRequest.requested_branch_code = request.Auth.Branch;
        changeRequest.requested_by = request.Auth.Username;

        _dbContext.ChangeRequests.Add(changeRequest);

        // The tracked row, which takes only the lock; the edited fields stay in new_record.
        Advertisement? locked = _dbContext.Advertisements.Find(request.id);

        locked!.locked = 1;

        // One save commits the change request and the lock together.
        await _dbContext.SaveChangesAsync();

        response = BaseResponse.GenerateResponse(new SuccessResponse("Sent for approval"), ResponseCode.Success, HttpStatusCode.OK);
        _log.Info("EditAdvertisement", "Sent for approval");

        await _ActivityLog.Warning(ActivityTypes.UPDATE, "advertisement edit request : advertisement - " + advertisement.title, request.Auth.Username);

        return response;
    }

    /// <summary>
    /// Applies or discards a pending change request of this module, depending on
    /// request.actionTaken.
    /// </summary>
    public async Task<BaseResponse> Approval(ApprovalRequest request)
    {

        // The lookup is limited to this module's type, so an id belonging to another module ends
        // in "Change request not found".
        ChangeRequest? changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();
        BaseResponse resp;

        // This check comes before the null check. A super admin may act on their own request,
        // anyone else may not; a missing request falls through to the not-found response.
        if (!request.Auth.IsSuperAdmin() && changeRequest != null && changeRequest.requested_by == request.Auth.Username)
        {
            resp =
              BaseResponse.GenerateResponse(
                new ErrorResponse("Same user detected"),
                ResponseCode.Duplicate, HttpStatusCode.UnprocessableEntity
                );

            return resp;
        }

        if (changeRequest != null)
        {
            // A request can be decided only once; approved or rejected requests are refused here.
            if (changeRequest.auth_action != AuthActions.PENDING)
            {
                resp =
                  BaseResponse.GenerateResponse(
                    new ErrorResponse("This request has already been Approved/Rejected"),
                    ResponseCode.AlreadyActedOn, HttpStatusCode.UnprocessableEntity
                    );

                return resp;
            }

            // Deserialized once, up front, because both the approve and reject branches use it,
            // reject for the id it unlocks.
            Advertisement? advertisement = JsonConvert.DeserializeObject<Advertisement>(changeRequest!.new_record);

            // actionTaken is compared as an exact, case-sensitive string. Anything other than
            // "approve" or "reject" gets "Unrecognized action".
            if (request.actionTaken == "approve")
            {

                if (changeRequest.pending_action == PendingActions.CREATE)
                {

                    // CREATE inserts the snapshot taken in Save as a new row, with its images
                    // already on disk.
                    _dbContext.Advertisements.Add(advertisement!);

                    // The request is marked approved with the approver's name, in the same save as
                    // the insert.
                    ChangeRequest? updated = _dbContext.ChangeRequests.Find(changeRequest.id)!;
                    updated.auth_action = AuthActions.APPROVED;
                    updated.authenticated_by = request.Auth.Username;

                    await _dbContext.SaveChangesAsync();

                    resp =
                      BaseResponse.GenerateResponse(
                        new SuccessResponse("Request approved successfully"),
                        ResponseCode.Success, HttpStatusCode.OK
                        );

                    string description = "a branch with pending action " + changeRequest!.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : advertisement - " + advertisement!.title;
                    await _ActivityLog.Info(ActivityTypes.APPROVE, description, request.Auth.Username);
                    return resp;
                }
                else if (changeRequest.pending_action == PendingActions.UPDATE)
                {
                    // UPDATE copies the snapshot's editable fields onto the tracked row found by
                    // id. Fields not listed here keep their current values, and locked goes back
                    // to 0 so the advertisement can be edited again.
                    Advertisement? beforeUpdate = _dbContext.Advertisements.Find(advertisement!.id);
                    // Update the advertisement with the new values
                    beforeUpdate!.title = advertisement.title;
                    beforeUpdate!.countries = advertisement.countries;
                    beforeUpdate!.valid_from = advertisement.valid_from;
                    beforeUpdate!.valid_to = advertisement.valid_to;
                    beforeUpdate!.images = advertisement.images;
                    beforeUpdate!.disabled = advertisement.disabled;
                    beforeUpdate!.locked = 0;

                    ChangeRequest? updated = _dbContext.ChangeRequests.Find(changeRequest.id)!;
                    updated.auth_action = AuthActions.APPROVED;
                    updated.authenticated_by = request.Auth.Username;

                    await _dbContext.SaveChangesAsync();

                    resp =
                      BaseResponse.GenerateResponse(
                        new SuccessResponse("Request approved successfully"),
                        ResponseCode.Success, HttpStatusCode.OK
                        );

                    string description = "an advertisement with pending action " + changeRequest!.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully :  advertisement - " + advertisement!.title;
                    await _ActivityLog.Info(ActivityTypes.APPROVE, description, request.Auth.Username);
                    return resp;
                }

                // Reached when pending_action is neither CREATE nor UPDATE; nothing is saved.
                resp =
                  BaseResponse.GenerateResponse(
                    new ErrorResponse("Invalid change request type"),
                    ResponseCode.InvalidPendingChangeAction,
                    HttpStatusCode.UnprocessableEntity
                    );

                return resp;
            }
            else if (request.actionTaken == "reject")
            {
                // Rejection only marks the request; the snapshot is never applied.
                ChangeRequest? updated = _dbContext.ChangeRequests.Find(changeRequest.id)!;
                updated.auth_action = AuthActions.REJECTED;
                updated.authenticated_by = request.Auth.Username;

                // Only an UPDATE locked a row. A CREATE has no row yet, so nothing needs
                // unlocking.
                if (changeRequest.pending_action == PendingActions.UPDATE)
                {
                    Advertisement? updatedAdvertisement = _dbContext.Advertisements.Find(advertisement!.id);
                    updatedAdvertisement!.locked = 0;
                }

                await _dbContext.SaveChangesAsync();

                resp =
                  BaseResponse.GenerateResponse(
                    new SuccessResponse("Request rejected successfully"),
                    ResponseCode.Success,
                    HttpStatusCode.OK
                    );

                string description = "a branch with pending action " + changeRequest!.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : advertisement - " + advertisement!.title;

                await _ActivityLog.Info(ActivityTypes.REJECT, description, request.Auth.Username);
                return resp;
            }

            resp =
              BaseResponse.GenerateResponse(
                new ErrorResponse("Unrecognized action"),
                ResponseCode.UnrecognizedBasicAction,
                HttpStatusCode.UnprocessableEntity
                );

            return resp;

        }

        resp =
          BaseResponse.GenerateResponse(
            new ErrorResponse("Change request not found"),
            ResponseCode.ChangeRequestNotFound,
            HttpStatusCode.UnprocessableEntity
            );

        return resp;
    }

    /// <summary>
    /// Collects the images of advertisements valid on request.date, with both ends inclusive. An
    /// advertisement valid from the 1st to the 10th is included for a date of the 10th, provided
    /// disabled and deleted are both 0.
    /// </summary>
    public async Task<BaseResponse> GetAdvertisementByCountry(AdvertisementGetByCountryRequest request)
    {
        List<AddImage> images = new List<AddImage>();

        foreach (var item in _dbContext.Advertisements.Where(x => x.valid_from <= request.date && x.valid_to >= request.date).Where(x => x.disabled == 0).Where(x => x.deleted == 0).ToList())
        {
            // An advertisement matches when its countries contain the requested country or the
            // "ALL" entry. The images of all matches are joined into one flat list.
            if (item.countries.Contains(request.country) || item.countries.Contains("ALL"))
            {
                foreach (var image in item.images)
                {
                    images.Add(image);
                }
            }
        }
        
        var resp = new AdvertisementGetByCountryResponse(images);

        return await BaseResponse.GenerateResponseAsync(resp, ResponseCode.Success, HttpStatusCode.OK);
    }
}
