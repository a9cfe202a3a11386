/*
 * Notification endpoints for list, initial create data, save, edit and approval, each a POST
 * forwarding to the injected notifications service and passing the result to Reply; the two
 * bodiless actions pass Caller.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Notifications to the app's users.
    /// </summary>
    [Route("api/backend/notifications")]
    public class NotificationsController : WelreRixController
    {
        private readonly INotificationsService _notificationsService;

        public NotificationsController(INotificationsService service)
        {
            _notificationsService = service;
        }

        [Authorize(new[] { Access.SUPER, "notification-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_notificationsService.List(Caller));

        /// <summary>
        /// Initial data for the create form carries the view permission, not create.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "notification-view" })]
        [HttpPost("initial-data")]
        public Task<IActionResult> InitialData() => Reply(_notificationsService.GetInitialCreateData(Caller));

        /// <summary>
        /// Save is the create route and carries the create permission.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "notification-create" })]
        [HttpPost("save")]
        public Task<IActionResult> Save(NotificationSaveRequest request) => Reply(_notificationsService.Save(request));

        /// <summary>
        /// Get-for-edit shares the edit permission with edit.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "notification-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_notificationsService.GetForEdit(request));

        [Authorize(new[] { Access.SUPER, "notification-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(NotificationEditRequest request) => Reply(_notificationsService.Edit(request));

        /// <summary>
        /// Approval uses the shared ApprovalRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "notification-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_notificationsService.Approval(request));
    }
}
