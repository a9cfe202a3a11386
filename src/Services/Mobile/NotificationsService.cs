/*
 * Runs a maker-checker workflow for mobile push notifications and serves the read side to mobile
 * users. Save and Edit do not write to Notifications. Instead they serialize a proposed
 * Notification into a PENDING ChangeRequest. Approval later either applies that record and
 * broadcasts it through INotificationService, or marks it rejected. Edit sets the notification's
 * locked flag, which blocks further edits until Approval approves or rejects that request. The
 * mobile-facing methods list a user's notifications within a date window and set that user's
 * is_read entry inside the notification's user_data list.
 */
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using System.Net;
using Newtonsoft.Json;
using WelreRix.Persistance;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Hosting;
using WelreRix.Data;
using System.Linq.Expressions;
using Logger_.NET_;
using WelreRix.Services.Backend;
using WelreRix.Responses.Backend;
using WelreRix.Requests.Mobile;
using WelreRix.Requests.Backend;

namespace WelreRix.Services.Mobile
{
    internal class NotificationsService : INotificationsService
    {
        /// <summary>
        /// Tags every ChangeRequest this service creates and filters every ChangeRequest it reads,
        /// so List and Approval only ever see notification requests.
        /// </summary>
        private readonly string _Module = BackendModules.NOTIFICATION;
        private IActivityLogService _ActivityLog;
        private IApplicationDBContext _dbContext;
        private INotificationService _notificationService;
        private IWebHostEnvironment _hostingEnvironment;
        private Log _log;

        public NotificationsService(IActivityLogService activityLog, IApplicationDBContext dBContext, INotificationService notificationService, IWebHostEnvironment hostEnvironment, Log log)
        {
            _ActivityLog = activityLog;
            _dbContext = dBContext;
            _notificationService = notificationService;
            _hostingEnvironment = hostEnvironment;
            _log = log;
        }
        /// <summary>
        /// Loads the whole Notifications table newest-first and pairs it with the notification
        /// change requests still awaiting a decision.
        /// </summary>
        public async Task<BaseResponse> List(BaseRequest request)
        {
            var allNotifications = _dbContext.Notifications
                                     .OrderByDescending(x => x.updated_at)
                                     .ToList();

            List<ChangeRequest> pendingChangeRequests;

            // Super admins see every pending request. Other users do not see their own requests,
            // which matches Approval refusing to let them decide those requests.
            if (request.Auth.IsSuperAdmin())
            {
                pendingChangeRequests = _dbContext.ChangeRequests
                    .Where(cr => cr.type == _Module)
                    .Where(cr => cr.auth_action==AuthActions.PENDING)
                    .ToList();
            }
            else
            {
                pendingChangeRequests = _dbContext.ChangeRequests
                    .Where(cr => cr.type == _Module)
                    .Where(cr => cr.auth_action==AuthActions.PENDING)
                    .Where(cr => cr.requested_by!=request.Auth.Username)
                    .ToList();
            }

            var response = new NotificationListResponse(allNotifications, pendingChangeRequests, ResponseCode.SUCCESS, HttpStatusCode.OK);

            await _ActivityLog.Info(ActivityTypes.VIEW, "view notification list",request.Auth.Username);
            return response;
        }
        /// <summary>
        /// Supplies the create form with the full Countries table. Nothing is filtered or paged.
        /// </summary>
        public async Task<BaseResponse> GetInitialCreateData(BaseRequest request)
        {
            var countries = _dbContext.Countries.ToList();
            await _ActivityLog.Info(ActivityTypes.VIEW, "Navigated to notification Create", request.Auth.Username);
            return BaseResponse.GenerateResponse(new
            {
                countries,
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Builds the Notification only in memory. Its JSON goes into the ChangeRequest's
        /// new_record, and the row appears in Notifications only when Approval approves the CREATE.
        /// </summary>
        public async Task<BaseResponse> Save(NotificationSaveRequest request)
        {
            var notificationData = new Notification();

            notificationData.title = request.title;
            notificationData.message = request.message;
            notificationData.disabled = request.disabled;

            // Takes a snapshot of all mobile users at request time. With 3 users now, user_data
            // gets 3 unread entries. A user created afterwards has no entry, so
            // MarkNotificationAsRead answers that user with the 'User data not found' error.
            var mobileUsers = _dbContext.MobileUsers.ToList();

            notificationData.user_data = mobileUsers
                .Select(user => new NotificationReadData
                {
                    user_id = user.id,
                    is_read = false
                })
                .ToList();

            var changeRequest = new ChangeRequest();
            changeRequest.type = _Module;
            changeRequest.pending_action = PendingActions.CREATE;
            changeRequest.auth_action = AuthActions.PENDING;
            // new_record is the only copy of the proposed notification. Approval deserializes
            // exactly this JSON, so any field left unset here stays at its default in the stored
            // row.
            changeRequest.new_record = JsonConvert.SerializeObject(notificationData);
            // Records the requester, which Approval compares against the approver to block
            // self-approval by non-super-admins.
            changeRequest.requested_branch_code = request.Auth.Branch;
            changeRequest.requested_by = request.Auth.Username;

            _dbContext.ChangeRequests.Add(changeRequest);
            await _dbContext.SaveChangesAsync();

            var response = BaseResponse.GenerateResponse(new
            {
                Message = $"Notification sent for approval"
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);

            _log.Info($"CreateNotification", $"Notification sent for approval");
            await _ActivityLog.Warning(ActivityTypes.CREATE, $"Notification create request : Notification - {request.title}", request.Auth.Username);
            return response;
        }
        /// <summary>
        /// Looks the notification up by primary key. A missing id returns VALIDATION_ERROR with 422
        /// instead of throwing.
        /// </summary>
        public async Task<BaseResponse> GetForEdit(GetItemForEditRequest request)
        {
            var notification = _dbContext.Notifications.Find(request.Id);

            if (notification == null)
            {
                return BaseResponse.GenerateResponse(new
                {
                    Message = "Notification not found"
                }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
            }

            await _ActivityLog.Info(ActivityTypes.VIEW, $"get notification for edit request: role - {notification.title}", request.Auth.Username);

            return BaseResponse.GenerateResponse(new
            {
                notification = notification
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Everything runs inside one try block. If Find returns null, calling Clone throws, and
        /// the catch turns that into an INTERNAL_SERVER_ERROR_OCCURRED response carrying the
        /// exception message.
        /// </summary>
        public async Task<BaseResponse> Edit(NotificationEditRequest request)
        {
            try
            {
                var notification = _dbContext.Notifications.Find(request.id);
                // original_record is serialized from this Clone result, which is taken before
                // locked is changed below.
                var originalRecord = (Notification)notification.Clone();

                // locked marks a notification with an outstanding UPDATE request. Only Approval
                // resets it, on either approve or reject of that UPDATE.
                if (notification.locked == 1)
                {
                    _log.Warning($"EditNotification", $"Pending change request for Notification '{originalRecord.id}' exists");
                    return await BaseResponse.GenerateResponseAsync(new
                    {
                        Message = $"Pending change request for Notification '{originalRecord.id}' exists"
                    }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
                }

                // The lock is saved in its own SaveChangesAsync before the change request exists.
                // If the second save below throws, the catch returns 500 and the notification
                // stays locked.
                notification.locked = AppDefaults.YES;
                await _dbContext.SaveChangesAsync();
                
                var notificationData =  new Notification();

                // The id from the request is what Approval uses to find the row to overwrite.
                notificationData.id = request.id;
                notificationData.title = request.title;
                notificationData.message = request.message;
                notificationData.disabled = request.disabled;

                // user_data is rebuilt with every current user marked unread. Because Approval
                // copies user_data on UPDATE, an approved edit resets read state for everyone.
                var mobileUsers = _dbContext.MobileUsers.ToList();

                notificationData.user_data = mobileUsers
                    .Select(user => new NotificationReadData
                    {
                        user_id = user.id,
                        is_read = false
                    })
                    .ToList();


                var changeRequest = new ChangeRequest();
                changeRequest.type = _Module;
                changeRequest.pending_action = PendingActions.UPDATE;
                changeRequest.auth_action = AuthActions.PENDING;
                // Stores both the before and after JSON so a reviewer can compare them. Approval
                // itself only reads new_record.
                changeRequest.original_record = JsonConvert.SerializeObject(originalRecord);
                changeRequest.new_record = JsonConvert.SerializeObject(notificationData);
                changeRequest.requested_branch_code = request.Auth.Branch;
                changeRequest.requested_by = request.Auth.Username;

                _dbContext.ChangeRequests.Add(changeRequest);
                await _dbContext.SaveChangesAsync();

                _log.Info($"EditNotification", $"Sent for approval");
                await _ActivityLog.Warning(ActivityTypes.UPDATE, "notification edit request : notification - "+notification.id.ToString(), request.Auth.Username);
                return await BaseResponse.GenerateResponseAsync(new
                {
                    Message = $"notification sent for approval"
                }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                _log.Info("Exception", ex);
                return await BaseResponse.GenerateResponseAsync(new
                {
                    Message = ex.Message
                }, ResponseCode.INTERNAL_SERVER_ERROR_OCCURRED, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Matches the change request by id and by _Module, so an id belonging to another module's
        /// request is reported as not found.
        /// </summary>
        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            var changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

            // Non-super-admins cannot decide their own requests. Super admins may approve or
            // reject requests they made themselves.
            if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
            {
                return await BaseResponse.GenerateResponseAsync(new
                {
                    Message = $"Same user detected"
                }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
            }

            if (changeRequest != null)
            {
                // Only PENDING requests are acted on. A second approve or reject of the same
                // request gets PENDING_APPROVAL_CHANGE_REQUEST_EXISTS.
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    return await BaseResponse.GenerateResponseAsync(new
                    {
                        Message = $"This request has already been Approved/Rejected"
                    }, ResponseCode.PENDING_APPROVAL_CHANGE_REQUEST_EXISTS, HttpStatusCode.UnprocessableEntity);
                }

                // Deserialized for every action. The reject path uses only its id, to unlock the
                // notification on an UPDATE.
                Notification notification = JsonConvert.DeserializeObject<Notification>(changeRequest.new_record);
                string webRootPath = _hostingEnvironment.WebRootPath;

                if (request.actionTaken == AuthActions.APPROVE)
                {
                    if (changeRequest.pending_action == PendingActions.CREATE)
                    {

                        // The new row and the request's APPROVED status are written by the same
                        // SaveChangesAsync call.
                        _dbContext.Notifications.Add(notification);

                        // The request is fetched again by id from the context and updated there
                        // before saving.
                        var changeRequestItem = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestItem.auth_action = AuthActions.APPROVED;
                        changeRequestItem.authenticated_by = request.Auth.Username;

                        await _dbContext.SaveChangesAsync();

                        var msg = $"a notification with pending action {changeRequest.pending_action}, " +
                            $"{(request.actionTaken == AuthActions.APPROVE ? "approved" : "rejected")} " +
                                $"successfully : notification - {notification.id.ToString()}";

                        await _ActivityLog.Info(ActivityTypes.APPROVE, msg, request.Auth.Username);

                        var sendNotificationServiceRequest = new SendNotificationServiceRequest()
                        {
                            Title = notification.title,
                            Body = notification.message,
                        };
                        // Runs after the save, so the notification is already stored when the
                        // broadcast starts. Only title and message are sent, with no recipient
                        // list from user_data.
                        await _notificationService.SendMessage(sendNotificationServiceRequest);

                        return await BaseResponse.GenerateResponseAsync(new
                        {
                            Message = $"Request approved successfully"
                        }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                    }
                    else if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Overwrites the tracked row field by field from new_record and clears
                        // locked, so the notification can be edited again.
                        var notificationItem = _dbContext.Notifications.Find(notification.id);
                        notificationItem.title = notification.title;
                        notificationItem.message = notification.message;
                        notificationItem.user_data = notification.user_data;
                        notificationItem.disabled = notification.disabled;
                        notificationItem.locked = AppDefaults.NO;

                        var changeRequestItem = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestItem.auth_action = AuthActions.APPROVED;
                        changeRequestItem.authenticated_by = request.Auth.Username;

                        await _dbContext.SaveChangesAsync();

                        var msg = $"a notification with pending action {changeRequest.pending_action}, " +
                            $"{(request.actionTaken == AuthActions.APPROVE ? "approved" : "rejected")} " +
                                $"successfully : notification - {notification.id.ToString()}";

                        await _ActivityLog.Info(ActivityTypes.APPROVE, msg, request.Auth.Username);

                        var sendNotificationServiceRequest = new SendNotificationServiceRequest()
                        {
                            Title = notification.title,
                            Body = notification.message,
                        };
                        // Approved edits are broadcast again, the same way as new notifications.
                        await _notificationService.SendMessage(sendNotificationServiceRequest);

                        return await BaseResponse.GenerateResponseAsync(new
                        {
                            Message = $"Request approved successfully"
                        }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                    }
                    else
                    {
                        // An unknown pending_action returns an error and saves nothing, so the
                        // request stays PENDING.
                        return BaseResponse.GenerateResponse(new
                        {
                            Message = $"Invalid change request type"
                        }, ResponseCode.INVALID_CHANGE_REQUEST_TYPE, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (request.actionTaken == AuthActions.REJECT)
                {

                    // Rejection only changes the request's status and approver. The proposed
                    // record is discarded.
                    var changeRequestItem = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestItem.auth_action = AuthActions.REJECTED;
                    changeRequestItem.authenticated_by = request.Auth.Username;

                    // Only an UPDATE has a locked row to release. A rejected CREATE never reached
                    // Notifications.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        var notificationItem = _dbContext.Notifications.Find(notification.id);
                        notificationItem.locked = AppDefaults.NO;
                    }

                    await _dbContext.SaveChangesAsync();

                    var msg = $"a notification with pending action {changeRequest.pending_action}, " +
                        $"{(request.actionTaken == AuthActions.APPROVE ? "approved" : "rejected")} " +
                            $"successfully : notificaion - {notification.id.ToString()}";
                    await _ActivityLog.Info(ActivityTypes.REJECT, msg, request.Auth.Username);

                    return BaseResponse.GenerateResponse(new
                    {
                        Message = $"Request rejected successfully"
                    }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    // Any actionTaken other than APPROVE or REJECT leaves the request PENDING.
                    return BaseResponse.GenerateResponse(new
                    {
                        Message = $"Unrecognized action"
                    }, ResponseCode.INVALID_ACTION, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return BaseResponse.GenerateResponse(new
                {
                    Message = $"Change request not found"
                }, ResponseCode.CHANGE_REQUEST_NOT_FOUND, HttpStatusCode.UnprocessableEntity);
            }
        }
        /// <summary>
        /// Selection uses a date window, the enabled and not-deleted flags and the caller's account
        /// creation time. No country field is read here.
        /// </summary>
        public async Task<BaseResponse> GetNotificationByCountry(WelreRix.Requests.Mobile.NotificationGetByCountryRequest request)
        {
            // The caller's account is needed only for its created_at, which hides notifications
            // updated before the user registered.
            var mobileUser = _dbContext.MobileUsers
                                       .FirstOrDefault(x => x.id == request.Auth.Id);

            DateTime toDate;
            DateTime fromDate;

            // With range 7 the window runs from midnight seven days before today to 23:59:59
            // today, which is eight calendar days. With range 0 it covers only the calendar day of
            // request.date.
            if (request.range != 0)
            {
                fromDate = DateTime.Today.AddDays(-request.range).Date;
                toDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            else
            {
                fromDate = request.date.Date;
                toDate = request.date.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            }

            var notifications = _dbContext.Notifications
                .Where(x => x.updated_at >= fromDate)
                .Where(x => x.updated_at <= toDate)
                .OrderByDescending(x => x.updated_at)
                .Where(x => x.disabled == AppDefaults.NO)
                .Where(x => x.deleted == AppDefaults.NO)
                .Where(x => x.updated_at >= mobileUser.created_at)
                .ToList();

                int notReadNotification = 0;
                var notificationData = new List<NotificationData>();

                foreach (var notification in notifications)
                {
                    var data = new NotificationData
                    {
                        notificationId = notification.id,
                        title = notification.title,
                        message = notification.message,
                        date = notification.updated_at,
                        is_read = notification.user_data.Any(user => user.user_id == request.Auth.Id && user.is_read),
                    };

                    notificationData.Add(data);

                    // notReadNotification counts the unread items within the returned window only,
                    // not across all notifications.
                    if (!data.is_read)
                    {
                        notReadNotification++;
                    }
                }

                return BaseResponse.GenerateResponse(new
                {
                    notificationData,
                    notReadNotification
                }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }

        /// <summary>
        /// Sets the caller's is_read entry on one notification. A second call for the same user and
        /// notification returns success again.
        /// </summary>
        public async Task<BaseResponse> MarkNotificationAsRead(GetReadNotificationRequest request)
        {
            var notificationResult = _dbContext.Notifications
                                                .FirstOrDefault(notification => notification.id == request.notificationId);

            if (notificationResult != null)
            {
                // Picks the first entry for the caller. Users without an entry, such as those
                // created after the notification was built, get a validation error.
                var userData = notificationResult.user_data.Where(userData => userData.user_id == request.Auth.Id).FirstOrDefault();

                if (userData != null)
                {
                    // The change is made on the loaded entity's user_data item and then persisted
                    // with SaveChangesAsync.
                    userData.is_read = true;
                    await _dbContext.SaveChangesAsync();

                    return BaseResponse.GenerateResponse(new
                    {
                        Message = $"User read the notification"
                    }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    return BaseResponse.GenerateResponse(new
                    {
                        Message = $"User data not found for the specified user and notification"
                    }, ResponseCode.VALIDATION_ERROR, HttpStatusCode.UnprocessableEntity);
                } 
            }
            else
            {
                // An unknown notification id returns ResponseCode.NotFound but with HTTP 422
                // rather than 404.
                return BaseResponse.GenerateResponse(new
                {
                    Message = $"Notification not found for the specified ID."
                }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
            }

        }
    }
}
