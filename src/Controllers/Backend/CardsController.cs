/*
 * Back-office access to app users' cards and wallets through the injected IIPGService, passing
 * each result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// The app users' cards and wallets.
    /// </summary>
    [Route("api/backend/cards")]
    public class CardsController : WelreRixController
    {
        private readonly IIPGService _ipgService;

        public CardsController(IIPGService service)
        {
            _ipgService = service;
        }

        /// <summary>
        /// The card list is tagged with the app user view permission, not a card one.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-view" })]
        [HttpPost("user-card-list")]
        public Task<IActionResult> UserCardList(GetUserCardListRequest request) => Reply(_ipgService.GetUsersCardList(request));

        /// <summary>
        /// Clearing a wallet is tagged with the app user edit permission.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "app-user-edit" })]
        [HttpPost("clear-wallet")]
        public Task<IActionResult> ClearWallet(ClearWalletRequest request) => Reply(_ipgService.ClearWallet(request));
    }
}
