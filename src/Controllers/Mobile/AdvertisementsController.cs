/*
 * Exposes one mobile POST endpoint, by-country, that passes the posted
 * AdvertisementGetByCountryRequest to IAdvertisementService and returns the result through Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Adverts for the app.
    /// </summary>
    [Route("api/mobile/advertisements")]
    public class AdvertisementsController : WelreRixController
    {
        private readonly IAdvertisementService _advertisementService;

        public AdvertisementsController(IAdvertisementService service)
        {
            _advertisementService = service;
        }

        /// <summary>
        /// Carries no MobileAuthorize attribute, unlike the token-bearing mobile actions.
        /// </summary>
        [HttpPost("by-country")]
        public Task<IActionResult> ByCountry(AdvertisementGetByCountryRequest request) => Reply(_advertisementService.GetAdvertisementByCountry(request));
    }
}
