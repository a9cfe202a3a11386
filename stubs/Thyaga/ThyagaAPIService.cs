// Stand-in for the Thyaga gift-voucher client: products come from the small catalogue below,
// orders are placed and confirmed in memory. Results are BaseResponse envelopes (StatusCode and
// Data), as the callers read them.
using System.Collections.Concurrent;
using System.Net;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Thyaga.Helpers.Requests;
using Thyaga.Helpers.Responses;

namespace Thyaga
{
    public class ThyagaConfiguration
    {
    }

    public class ThyagaAPIService
    {
        private static readonly List<ThyagaProductsResponse.Product> _products = new()
        {
            new() { id = 1, title = "Book Shop Voucher", description = "A voucher for any book shop of the network", slug = "book-shop", featured = true,
                themes = new() { new() { id = 11, thumbnail = "/Images/Thyaga/book-shop.png" } } },
            new() { id = 2, title = "Supermarket Voucher", description = "Groceries at partner supermarkets", slug = "supermarket", featured = false,
                themes = new() { new() { id = 21, thumbnail = "/Images/Thyaga/supermarket.png" } } },
        };

        private static readonly ConcurrentDictionary<string, PlaceOrderRequest> _orders = new();
        private static readonly ConcurrentDictionary<string, string> _vouchers = new();

        public BaseResponse GetProducts()
        {
            return BaseResponse.GenerateResponse(new ThyagaProductsResponse { products = _products }, ResponseCode.SUCCESS);
        }

        /// <summary>
        /// Places an order for a known product and an amount above zero; it waits for
        /// ConfirmOrder once the card is paid.
        /// </summary>
        public BaseResponse PlaceOrder(PlaceOrderRequest request)
        {
            if (!_products.Any(p => p.id == request.productId) || request.amount <= 0)
                return BaseResponse.GenerateResponse(new ThyagaPlaceOrderResponse { status = "FAILED" }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.BadRequest);
            string purchaseId = "TPO" + Guid.NewGuid().ToString("N")[..12];
            _orders[purchaseId] = request;
            return BaseResponse.GenerateResponse(new ThyagaPlaceOrderResponse { status = "SUCCESSFUL", purchaseId = purchaseId }, ResponseCode.SUCCESS);
        }

        public BaseResponse ConfirmOrder(ConfirmOrderRequest request)
        {
            if (request.purchaseId == null || !_orders.ContainsKey(request.purchaseId) || _vouchers.ContainsKey(request.purchaseId))
                return BaseResponse.GenerateResponse(new ThyagaConfirmOrderResponse { status = "FAILED", purchaseId = request.purchaseId }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.BadRequest);
            string voucherId = _vouchers[request.purchaseId] = "TV" + Guid.NewGuid().ToString("N")[..10];
            return BaseResponse.GenerateResponse(new ThyagaConfirmOrderResponse { status = "COMPLETE", purchaseId = request.purchaseId, voucherId = voucherId }, ResponseCode.SUCCESS);
        }
    }
}

namespace Thyaga.Helpers.Requests
{
    public class PlaceOrderRequest
    {
        public string sequence { get; set; }
        public double amount { get; set; }
        public string message { get; set; }
        public string mobileNumber { get; set; }
        public string email { get; set; }
        public int productId { get; set; }
        public string receiverName { get; set; }
        public string sendAt { get; set; }
        public bool sendLater { get; set; }
        public string senderName { get; set; }
        public int themeId { get; set; }
        public bool viaEmail { get; set; }
        public bool viaSms { get; set; }
    }

    public class ConfirmOrderRequest
    {
        public string payeeName { get; set; }
        public string paymentType { get; set; }
        public string purchaseId { get; set; }
    }
}

namespace Thyaga.Helpers.Responses
{
    public class ThyagaProductsResponse
    {
        public IEnumerable<Product> products { get; set; }

        public class Product
        {
            public int id { get; set; }
            public string title { get; set; }
            public string description { get; set; }
            public string slug { get; set; }
            public bool featured { get; set; }
            public List<Theme> themes { get; set; }
        }

        public class Theme
        {
            public int id { get; set; }
            public string thumbnail { get; set; }
        }
    }

    public class ThyagaPlaceOrderResponse
    {
        public string status { get; set; }
        public string purchaseId { get; set; }
    }

    public class ThyagaConfirmOrderResponse
    {
        public string status { get; set; }
        public string purchaseId { get; set; }
        public string voucherId { get; set; }
    }
}
