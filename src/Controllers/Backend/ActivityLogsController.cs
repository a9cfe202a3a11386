/*
 * Exposes the activity log list as a POST endpoint that hands the request to the activity log
 * service and passes its result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Backend;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// The activity log.
    /// </summary>
    [Route("api/backend/activity-logs")]
    public class ActivityLogsController : WelreRixController
    {
        private readonly IActivityLogService _activityLogService;

        public ActivityLogsController(IActivityLogService service)
        {
            _activityLogService = service;
        }

        /// <summary>
        /// Carries a bare Authorize, with no permission names listed.
        /// </summary>
        [Authorize]
        [HttpPost("list")]
        public Task<IActionResult> List(ActivityLogListRequest request) => Reply(_activityLogService.List(request));
    }
}
