/*
 * News endpoints for list, save, edit and approval; each POST forwards to the injected news feed
 * service and passes the result to Reply, with a news permission named beside Access.SUPER.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// News.
    /// </summary>
    [Route("api/backend/news")]
    public class NewsController : WelreRixController
    {
        private readonly INewsFeedService _newsService;

        public NewsController(INewsFeedService service)
        {
            _newsService = service;
        }

        /// <summary>
        /// List takes no body and passes Caller.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "news-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_newsService.List(Caller));

        /// <summary>
        /// Save is the create route and carries the create permission.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "news-create" })]
        [HttpPost("save")]
        public Task<IActionResult> Save(NewsSaveRequest request) => Reply(_newsService.Save(request));

        /// <summary>
        /// Get-for-edit shares the edit permission with edit.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "news-edit" })]
        [HttpPost("get-for-edit")]
        public Task<IActionResult> GetForEdit(GetItemForEditRequest request) => Reply(_newsService.GetForEdit(request));

        [Authorize(new[] { Access.SUPER, "news-edit" })]
        [HttpPost("edit")]
        public Task<IActionResult> Edit(NewsEditRequest request) => Reply(_newsService.Edit(request));

        /// <summary>
        /// Approval uses the shared ApprovalRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "news-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_newsService.Approval(request));
    }
}
