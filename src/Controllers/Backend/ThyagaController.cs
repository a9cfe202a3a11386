/*
 * Exposes one back-office POST action, transactions, which passes the posted
 * ThyagaGetTransactionsRequest to IThyagaService and returns the result through Reply. The service
 * and request types come from the Mobile namespaces, so this is the same IThyagaService the mobile
 * ThyagaController uses.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Backend
{
    /// <summary>
    /// Gift vouchers in the back office.
    /// </summary>
    [Route("api/backend/thyaga")]
    public class ThyagaController : WelreRixController
    {
        private readonly IThyagaService _thyagaService;

        public ThyagaController(IThyagaService service)
        {
            _thyagaService = service;
        }

        [Authorize(new[] { Access.SUPER, "thyaga-report-view" })]
        [HttpPost("transactions")]
        public Task<IActionResult> Transactions(ThyagaGetTransactionsRequest request) => Reply(_thyagaService.GetThyagaTransactions(request));
    }
}
