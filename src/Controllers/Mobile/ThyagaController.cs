/*
 * Exposes gift voucher orders under api/mobile/thyaga, forwarding each POST action to
 * IThyagaService through Reply. Every action except callback-3ds carries MobileAuthorize. The
 * products action passes Caller; place-order and place-order-3ds bind the same
 * ThyagaPlaceOrderRequest and call PlaceOrder or PlaceOrder3DS; final-status binds its own
 * request. The same IThyagaService also backs the back-office transactions endpoint.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// Gift vouchers from the app; the card gateway calls callback-3ds.
    /// </summary>
    [Route("api/mobile/thyaga")]
    public class ThyagaController : WelreRixController
    {
        private readonly IThyagaService _thyagaService;

        public ThyagaController(IThyagaService service)
        {
            _thyagaService = service;
        }

        [MobileAuthorize]
        [HttpPost("products")]
        public Task<IActionResult> Products() => Reply(_thyagaService.GetProducts(Caller));

        [MobileAuthorize]
        [HttpPost("approximates")]
        public Task<IActionResult> Approximates(ThyagaGetApproximatesRequest request) => Reply(_thyagaService.GetApproximates(request));

        [MobileAuthorize]
        [HttpPost("place-order")]
        public Task<IActionResult> PlaceOrder(ThyagaPlaceOrderRequest request) => Reply(_thyagaService.PlaceOrder(request));

        [MobileAuthorize]
        [HttpPost("place-order-3ds")]
        public Task<IActionResult> PlaceOrder3ds(ThyagaPlaceOrderRequest request) => Reply(_thyagaService.PlaceOrder3DS(request));

        /// <summary>
        /// The route id binds to a long, and BodyText is awaited before PaymentCallback3DS is
        /// called. No MobileAuthorize is applied.
        /// </summary>
        [HttpPost("callback-3ds/{id}")]
        public async Task<IActionResult> Callback3ds(long id) => await Reply(_thyagaService.PaymentCallback3DS(id, await BodyText()));

        [MobileAuthorize]
        [HttpPost("final-status")]
        public Task<IActionResult> FinalStatus(GetFinalTransactionStatusRequest request) => Reply(_thyagaService.GetFinalTransactionStatus(request));
    }
}
