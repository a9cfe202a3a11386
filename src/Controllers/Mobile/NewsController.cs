/*
 * Exposes api/mobile/news/list, which passes the posted NewsGetRequest to INewsFeedService.GetNews
 * and returns through Reply. It carries no MobileAuthorize.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// News for the app.
    /// </summary>
    [Route("api/mobile/news")]
    public class NewsController : WelreRixController
    {
        private readonly INewsFeedService _newsService;

        public NewsController(INewsFeedService service)
        {
            _newsService = service;
        }

        [HttpPost("list")]
        public Task<IActionResult> List(NewsGetRequest request) => Reply(_newsService.GetNews(request));
    }
}
