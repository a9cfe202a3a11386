/*
 * Exposes card-gateway provider data under api/mobile/ipg-providers, forwarding to
 * IIPGProviderService through Reply, with no MobileAuthorize on either action.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Card-gateway providers and their currencies for the app.
    /// </summary>
    [Route("api/mobile/ipg-providers")]
    public class IPGProvidersController : WelreRixController
    {
        private readonly IIPGProviderService _providerService;

        public IPGProvidersController(IIPGProviderService service)
        {
            _providerService = service;
        }

        [HttpPost("all")]
        public Task<IActionResult> All(IPGProviderGetAllRequest request) => Reply(_providerService.GetAllProviders(request));

        /// <summary>
        /// GetProviderCurrencies takes no argument at all, not even Caller, so its result cannot
        /// depend on who calls.
        /// </summary>
        [HttpPost("currencies")]
        public Task<IActionResult> Currencies() => Reply(_providerService.GetProviderCurrencies());
    }
}
