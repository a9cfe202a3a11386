/*
 * Exposes card actions under api/mobile/ipg through IIPGService, each returning via Reply. The
 * add-card-payload and card-list actions pass Caller only, and delete-card passes its posted
 * request. Add-card-callback carries no MobileAuthorize and hands the route id and raw body text
 * to AddCardCallback.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// The app user's cards; the card gateway calls add-card-callback.
    /// </summary>
    [Route("api/mobile/ipg")]
    public class CardsController : WelreRixController
    {
        private readonly IIPGService _ipgService;

        public CardsController(IIPGService service)
        {
            _ipgService = service;
        }

        [MobileAuthorize]
        [HttpPost("add-card-payload")]
        public Task<IActionResult> AddCardPayload() => Reply(_ipgService.GetAddCardPayload(Caller));

        [MobileAuthorize]
        [HttpPost("card-list")]
        public Task<IActionResult> CardList() => Reply(_ipgService.GetCardList(Caller));

        /// <summary>
        /// BodyText is awaited before AddCardCallback runs, so the service receives the whole body
        /// as one string along with the long route id.
        /// </summary>
        [HttpPost("add-card-callback/{id}")]
        public async Task<IActionResult> AddCardCallback(long id) => await Reply(_ipgService.AddCardCallback(id, await BodyText()));

        [MobileAuthorize]
        [HttpPost("delete-card")]
        public Task<IActionResult> DeleteCard(DeleteCardRequest request) => Reply(_ipgService.DeleteCard(request));
    }
}
