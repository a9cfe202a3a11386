/*
 * Manages news items through an approval flow. Save and Edit never change the News table
 * themselves: each stores a pending ChangeRequest holding the item as JSON, and Approval later
 * applies it or discards it. Edit sets locked on the item, and approving or rejecting an update
 * clears it, so an item has at most one pending edit at a time. List returns every item together
 * with the pending news requests the caller may act on. GetNews serves enabled, undeleted items
 * whose validity overlaps a requested day or a trailing range of days.
 */
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using System.Net;
using WelreRix.Services.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using Newtonsoft.Json;
using ApplicationCore.Common.Utils;
using Microsoft.AspNetCore.Hosting;
using WelreRix.Requests.Mobile;

namespace WelreRix.Services.Mobile
{
  internal class NewsFeedService : INewsFeedService
  {
    private IActivityLogService _ActivityLog;
    private IApplicationDBContext _dbContext;
    private IWebHostEnvironment _hostingEnvironment;
    private Logger_.NET_.Log _log;
    /// <summary>
    /// Change-request type used to tag new requests and to filter every change request query, so
    /// only news requests are listed or decided here.
    /// </summary>
    private readonly string _Module = BackendModules.NEWS;

    public NewsFeedService(
      IActivityLogService activityLog,
      IApplicationDBContext dBContext,
      IWebHostEnvironment hostEnvironment,
      Logger_.NET_.Log log)
    {
      this._ActivityLog = activityLog;
      this._dbContext = dBContext;
      this._hostingEnvironment = hostEnvironment;
      this._log = log;
    }

    /// <summary>
    /// Loads every news row, newest update first, with no paging and no filter on disabled or
    /// deleted, plus the pending news change requests.
    /// </summary>
    public async Task<BaseResponse> List(BaseRequest request)
    {
      List<News> all = _dbContext.News.OrderByDescending(x => x.updated_at).ToList();
      List<ChangeRequest> allPendingChangeRequests;

      // Super admins see all pending requests. Other users do not see their own, which matches
      // Approval refusing a non-super-admin who tries to decide their own request.
      if (request.Auth.IsSuperAdmin())
      {
        allPendingChangeRequests = _dbContext.ChangeRequests
          .Where(cr => cr.type == _Module)
          .Where(cr => cr.auth_action == AuthActions.PENDING)
          .ToList();
      }
      else
      {
        allPendingChangeRequests = _dbContext.ChangeRequests
          .Where(cr => cr.type == _Module)
          .Where(cr => cr.auth_action == AuthActions.PENDING)
          .Where(cr => cr.requested_by != request.Auth.Username)
          .ToList();
      }

      var response = new WelreRix.Responses.NewsListResponse(all, allPendingChangeRequests, ResponseCode.SUCCESS, HttpStatusCode.OK);

      await _ActivityLog.Info(ActivityTypes.VIEW, "view news list", request.Auth.Username);

      return response;
    }

    /// <summary>
    /// Builds an unsaved News from the request and stores only a CREATE change request; the News
    /// row is added when the request is approved.
    /// </summary>
    public async Task<BaseResponse> Save(WelreRix.Requests.Backend.NewsSaveRequest request)
    {
      var news = new News
      {
        title = request.title,
        content = request.content,
        valid_from = request.valid_from,
        valid_to = request.valid_to,
        disabled = request.disabled
      };

      // --- Save image with the format Images/News/{timestamp}/1.jpg ---
      long timestamp = SupportUtils.GetCurrentTimestamp();
      // The count is fixed at 1, so every saved image is named 1.jpg, and the timestamp folder
      // keeps files apart; with timestamp T the path is Images/News/T/1.jpg.
      int imageCount = 1;
      string wwwRootPath = _hostingEnvironment.WebRootPath;

      string newsImagePath = $"Images/News/{timestamp.ToString()}";
      if (!string.IsNullOrEmpty(request.image))
      {
        // The image file is written at once, before the change request is stored, and the returned
        // path goes into the serialized record.
        news.image = SupportUtils.SaveBase64AsImage(request.image, wwwRootPath, newsImagePath, $"{imageCount.ToString()}.jpg");
      }

      var changeRequest = new ChangeRequest
      {
        type = _Module,
        pending_action = PendingActions.CREATE,
        auth_action = AuthActions.PENDING,
        new_record = JsonConvert.SerializeObject(news),
        requested_branch_code = request.Auth.Branch,
        requested_by = request.Auth.Username
      };
      _dbContext.ChangeRequests.Add(changeRequest);
      // One SaveChangesAsync stores the change request; new_record carries no database id because
      // the News entity was never added.
      await _dbContext.SaveChangesAsync();

      var response = BaseResponse.GenerateResponse(new Message<string>("News sent for approval"),
        ResponseCode.SUCCESS,
        HttpStatusCode.OK);

      _log.Info("CreateNews", "News sent for approval");
      // Logged as a Warning of type CREATE, while views use Info.
      await _ActivityLog.Warning(ActivityTypes.CREATE, "News create request : News - " + request.title, request.Auth.Username);

      return response;
    }

    /// <summary>
    /// Finds by primary key and returns the row even if it is locked; only Edit enforces the lock.
    /// </summary>
    public async Task<BaseResponse> GetForEdit(GetItemForEditRequest request)
    {
      var news = _dbContext.News.Find(request.Id);

      if (news == null)
      {
        // A missing item gets ResponseCode.UNAUTHORIZED with HTTP 422.
        return BaseResponse.GenerateResponse(new Message<string>("News not found"),
                                              ResponseCode.UNAUTHORIZED,
                                              HttpStatusCode.UnprocessableEntity);
      }

      await _ActivityLog.Info(ActivityTypes.VIEW, $"get news for edit request: role - {news.title}", request.Auth.Username);

      return BaseResponse.GenerateResponse(
        new GenericObject<News>(news),
        ResponseCode.SUCCESS,
        HttpStatusCode.OK);
    }

    public async Task<BaseResponse> Edit(NewsEditRequest request)
    {
      try
      {
        // Find returns null for an unknown id, and the Clone call then throws; the catch below
        // turns that into a GENERAL_EXCEPTION with HTTP 500.
        var existing = _dbContext.News.Find(request.id);
        // The clone is taken before locked is set below, so original_record holds the item as it
        // was before the edit.
        News originalRecord = (News)existing.Clone();

        if (existing.locked == 1)
        {
          _log.Warning("EditNews", $"Pending change request for News '{originalRecord.id}' exists");
          return await BaseResponse.GenerateResponseAsync(new Message<string>($"Pending change request for News '{originalRecord.id}' exists"),
            ResponseCode.UNAUTHORIZED,
            HttpStatusCode.UnprocessableEntity);
        }

        // The lock is committed with the change request, so a second edit of the same item is
        // refused while this one waits. Only approving or rejecting an UPDATE sets locked back to
        // 0; if a step here throws, neither is stored.
        existing.locked = 1;

        // The copy keeps the id so Approval can find the row, and it starts with the stored image
        // so that an empty request.image leaves the picture unchanged.
        var news = new News
        {
          id = request.id,
          title = request.title,
          content = request.content,
          image = existing.image
        };

        // --- Save image with the format Images/News/{timestamp}/1.jpg ---
        long timestamp = SupportUtils.GetCurrentTimestamp();
        int imageCount = 1;
        string wwwRootPath = _hostingEnvironment.WebRootPath;

        string newsImagePath = $"Images/News/{timestamp.ToString()}";
        if (!string.IsNullOrEmpty(request.image))
        {
          // Sending back the stored path unchanged keeps the current picture without writing a new
          // file. Any other non-empty value is treated as Base64 image data. An empty image keeps
          // the stored picture.
          if (request.image == existing.image)
          {
            news.image = existing.image;
          }
          else
          {
            news.image = SupportUtils.SaveBase64AsImage(request.image, wwwRootPath, newsImagePath, $"{imageCount.ToString()}.jpg");
          }

        }
        // Validity dates and the disabled flag are always taken from the request, even when they
        // are unset.
        news.valid_from = request.valid_from;
        news.valid_to = request.valid_to;
        news.disabled = request.disabled;

        // Both the old and the new version are stored, so whoever decides the request can compare
        // them.
        var changeRequest = new ChangeRequest
        {
          type = _Module,
          pending_action = PendingActions.UPDATE,
          auth_action = AuthActions.PENDING,
          original_record = JsonConvert.SerializeObject(originalRecord),
          new_record = JsonConvert.SerializeObject(news),
          requested_branch_code = request.Auth.Branch,
          requested_by = request.Auth.Username
        };
        _dbContext.ChangeRequests.Add(changeRequest);
        // Because existing is tracked, this single save stores both the lock and the change
        // request.
        await _dbContext.SaveChangesAsync();

        _log.Info("EditNews", "Sent for approval");
        await _ActivityLog.Warning(ActivityTypes.UPDATE, "news edit request : news - " + existing.id, request.Auth.Username);

        return await BaseResponse.GenerateResponseAsync(new Message<string>("news sent for approval"),
          ResponseCode.SUCCESS,
          HttpStatusCode.OK);
      }
      catch (Exception ex)
      {
        _log.Info("Exception", ex);
        // The exception message is returned to the caller as it is, with HTTP 500.
        return await BaseResponse.GenerateResponseAsync(new Message<string>(ex.Message),
          ResponseCode.GENERAL_EXCEPTION,
          HttpStatusCode.InternalServerError);
      }
    }

    /// <summary>
    /// Applies or discards one pending news change request. In every path that reaches
    /// SaveChangesAsync, the request's status and the News row change in the same save.
    /// </summary>
    public async Task<BaseResponse> Approval(ApprovalRequest request)
    {
      // The type filter means an id that belongs to another module's request is reported as not
      // found.
      var changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

      // Blocks self-approval for users who are not super admins, before any status check.
      if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
      {
        return await BaseResponse.GenerateResponseAsync(new Message<string>("Same user detected"),
          ResponseCode.UNAUTHORIZED,
          HttpStatusCode.UnprocessableEntity);
      }

      if (changeRequest != null)
      {
        // Only PENDING requests can be decided; a second approve or reject gets
        // ALREADY_AUTHORIZED.
        if (changeRequest.auth_action != AuthActions.PENDING)
        {
          return await BaseResponse.GenerateResponseAsync(new Message<string>("This request has already been Approved/Rejected"),
            ResponseCode.ALREADY_AUTHORIZED,
            HttpStatusCode.UnprocessableEntity);
        }

        // new_record is deserialized once and used by every branch below, including the branch for
        // an unrecognized action.
        var news = JsonConvert.DeserializeObject<News>(changeRequest.new_record);
        string rootDir = _hostingEnvironment.WebRootPath;

        // actionTaken is compared exactly and with case, against "approve" and "reject".
        if (request.actionTaken == "approve")
        {
          if (changeRequest.pending_action == PendingActions.CREATE)
          {
            _dbContext.News.Add(news);

            // Find returns the change request already tracked from the query above, so its status
            // is saved together with the new News.
            var changeRequestToAuthenticate = _dbContext.ChangeRequests.Find(changeRequest.id);
            changeRequestToAuthenticate.auth_action = AuthActions.APPROVED;
            changeRequestToAuthenticate.authenticated_by = request.Auth.Username;

            await _dbContext.SaveChangesAsync();

            string activityText = "a news with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : news - " + news.id;

            await _ActivityLog.Info(ActivityTypes.APPROVE, activityText, request.Auth.Username);

            return await BaseResponse.GenerateResponseAsync(new Message<string>("Request approved successfully"),
                ResponseCode.SUCCESS,
                HttpStatusCode.OK);
          }
          else if (changeRequest.pending_action == PendingActions.UPDATE)
          {
            // Copies the editable fields onto the stored row; columns that are not listed here,
            // such as deleted, keep their current values.
            var newsToEdit = _dbContext.News.Find(news.id);
            newsToEdit.title = news.title;
            newsToEdit.content = news.content;
            newsToEdit.image = news.image;
            newsToEdit.valid_from = news.valid_from;
            newsToEdit.valid_to = news.valid_to;
            newsToEdit.disabled = news.disabled;
            // Clearing the lock here is what lets the item be edited again.
            newsToEdit.locked = 0;

            var changeRequestToAuthenticate = _dbContext.ChangeRequests.Find(changeRequest.id);
            changeRequestToAuthenticate.auth_action = AuthActions.APPROVED;
            changeRequestToAuthenticate.authenticated_by = request.Auth.Username;

            await _dbContext.SaveChangesAsync();

            string activityText = "a bank with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : bank - " + news.id;

            await _ActivityLog.Info(ActivityTypes.APPROVE, activityText, request.Auth.Username);

            return await BaseResponse.GenerateResponseAsync(new Message<string>("Request approved successfully"),
                ResponseCode.SUCCESS,
                HttpStatusCode.OK);
          }
          else
          {
            // For an unknown pending_action nothing is saved, so an item locked by Edit stays
            // locked.
            return BaseResponse.GenerateResponse(new Message<string>("Invalid change request type"),
             ResponseCode.UNRECOGNIZED_CHANGE_REQUEST_TYPE,
             HttpStatusCode.UnprocessableEntity);
          }


        }
        else if (request.actionTaken == "reject")
        {
          var changeRequestToAuthenticate = _dbContext.ChangeRequests.Find(changeRequest.id);
          changeRequestToAuthenticate.auth_action = AuthActions.REJECTED;
          changeRequestToAuthenticate.authenticated_by = request.Auth.Username;

          // Only UPDATE requests locked an item. A rejected CREATE has no News row to touch, and
          // its saved image file stays on disk.
          if (changeRequest.pending_action == PendingActions.UPDATE)
          {
            News newsEdit = _dbContext.News.Find(news.id);
            newsEdit.locked = 0;
          }

          await _dbContext.SaveChangesAsync();

          string activityText = "a bank with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : bank - " + news.id;

          await _ActivityLog.Info(ActivityTypes.REJECT, activityText, request.Auth.Username);

          return BaseResponse.GenerateResponse(new Message<string>("Request rejected successfully"),
           ResponseCode.SUCCESS,
           HttpStatusCode.OK);

        }
        else
        {
          return BaseResponse.GenerateResponse(new Message<string>("Unrecognized action"),
            ResponseCode.UNRECOGNIZED_ACTION,
            HttpStatusCode.UnprocessableEntity);
        }

      }
      else
      {
        return BaseResponse.GenerateResponse(new Message<string>("Change request not found"),
         ResponseCode.INVALID_CHANGE_REQUEST,
         HttpStatusCode.UnprocessableEntity);
      }
    }

    /// <summary>
    /// Returns enabled, undeleted news whose validity window overlaps the requested period, newest
    /// update first.
    /// </summary>
    public async Task<BaseResponse> GetNews(NewsGetRequest request)
    {
      // With range 0 the period is the whole calendar day of request.date, from 00:00:00 to
      // 23:59:59.
      var fromDate = request.date.Date;
      var toDate = (request.date.Date).AddHours(23).AddMinutes(59).AddSeconds(59);

      // Any non-zero range overrides date: range 7 gives midnight seven days before today through
      // 23:59:59 today, while a negative range places fromDate after today.
      if (request.range != 0)
      {
        fromDate = (DateTime.Today.AddDays(-(request.range)).Date);
        toDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
      }
      

      // This is an overlap test: an item valid from day 1 to day 10 is returned for a query on day
      // 5, and also for one spanning days 9 to 12.
      return await BaseResponse.GenerateResponseAsync(new GenericObject<List<News>>(_dbContext.News
          .Where(x => x.valid_from <= toDate)
          .Where(x => x.valid_to >= fromDate)
          .Where(x => x.disabled == 0)
          .Where(x => x.deleted == 0)
          .OrderByDescending(x => x.updated_at)
          .ToList()),
        ResponseCode.SUCCESS,
        HttpStatusCode.OK);
    }

  }
}
