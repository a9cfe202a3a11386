/*
 * Card-gateway currency endpoints for listing, saving and approving, each a POST forwarding to the
 * injected currency service and passing the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Card-gateway currencies and their rates.
    /// </summary>
    [Route("api/backend/ipg-currencies")]
    public class IPGCurrenciesController : WelreRixController
    {
        private readonly IIPGCurrencyService _currencyService;

        public IPGCurrenciesController(IIPGCurrencyService service)
        {
            _currencyService = service;
        }

        /// <summary>
        /// List names two view permissions, the currency one and the provider currency one, beside
        /// Access.SUPER.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "ipg-currency-view", "ipg-provider-currency-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List(IPGCurrencyListRequest request) => Reply(_currencyService.List(request));

        /// <summary>
        /// Save is tagged with the edit permission; there is no separate create permission here.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "ipg-currency-edit" })]
        [HttpPost("save")]
        public Task<IActionResult> Save(IPGCurrencyCreateRequest request) => Reply(_currencyService.Save(request));

        [Authorize(new[] { Access.SUPER, "ipg-currency-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_currencyService.Approval(request));
    }
}
