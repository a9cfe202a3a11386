/*
 * Card-gateway provider endpoints for listing, enabling or disabling, and approval, each a POST
 * forwarding to the injected provider service and passing the result to Reply.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Card-gateway providers.
    /// </summary>
    [Route("api/backend/ipg-providers")]
    public class IPGProvidersController : WelreRixController
    {
        private readonly IIPGProviderService _providerService;

        public IPGProvidersController(IIPGProviderService service)
        {
            _providerService = service;
        }

        /// <summary>
        /// List takes no body and passes Caller.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "ipg-provider-view" })]
        [HttpPost("list")]
        public Task<IActionResult> List() => Reply(_providerService.List(Caller));

        /// <summary>
        /// Enable-disable carries the edit permission and its own request type; providers have no
        /// create route.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "ipg-provider-edit" })]
        [HttpPost("enable-disable")]
        public Task<IActionResult> EnableDisable(IPGProviderEnableDisableRequest request) => Reply(_providerService.EnableDisable(request));

        /// <summary>
        /// Approval uses the shared ApprovalRequest.
        /// </summary>
        [Authorize(new[] { Access.SUPER, "ipg-provider-approve" })]
        [HttpPost("approval")]
        public Task<IActionResult> Approval(ApprovalRequest request) => Reply(_providerService.Approval(request));
    }
}
