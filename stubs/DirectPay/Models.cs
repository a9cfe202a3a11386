// Stand-in for the data types of the DirectPay gateway client library (card gateway, CEFT and
// billers): requests to the gateway, its result envelope and the data each call answers with.
// Written from the callers in src/; no part of the real library.
namespace DirectPay
{
    /// <summary>
    /// The sub-merchant a card payment is settled to.
    /// </summary>
    public static class Submerchants
    {
        public const string CEFT = "CEFT";
        public const string Cylaria = "CYLARIA";
        public const string ECHANNELLING = "ECHANNELLING";
        public const string TPCL = "TPCL";
    }
}

namespace DirectPay.Helpers.Responses
{
    /// <summary>
    /// A gateway result: an HTTP-like status and, on 200, the call's success data, else ErrorData.
    /// </summary>
    public class DPSIBaseResponse
    {
        public int statusCode { get; set; }
        public object data { get; set; }

        public static DPSIBaseResponse Ok(object data) => new() { statusCode = 200, data = data };

        public static DPSIBaseResponse Fail(int statusCode, string code, string message) =>
            new() { statusCode = statusCode, data = new Models.ErrorData { code = code, message = message } };
    }
}

namespace DirectPay.Helpers.Responses.Models
{
    public class ErrorData
    {
        public string code { get; set; }
        public string message { get; set; }
    }

    public class SuccessTransactionStatusData
    {
        public string transactionStatus { get; set; }
        public string transactionId { get; set; }
    }

    public class SuccessFundTransferData
    {
        public bool success { get; set; }
        public string resultDescription { get; set; }
        public string transactionId { get; set; }
    }

    public class SuccessVoidRefundData
    {
        public string status { get; set; }
        public string transactionId { get; set; }
    }

    public class SuccessCardPaymentData
    {
        public DirectPay.IPG.Models.CardTransaction transaction { get; set; }
    }

    public class SuccessCheckPaymentData
    {
        public string transactionStatus { get; set; }
        public string transactionId { get; set; }
    }

    public class SuccessBillPaymentData
    {
        public string transactionId { get; set; }
    }

    public class SuccessCategoryData
    {
        public List<CategoryDatum> categoryData { get; set; }

        public class CategoryDatum
        {
            public string category { get; set; }
            public string logo { get; set; }
        }
    }

    public class SuccessCardListData
    {
        public string walletId { get; set; }
        public IEnumerable<DirectPay.IPG.Models.CardData> card_list { get; set; }
    }

    public class SuccessBillerData
    {
        public IEnumerable<BillerDatum> billerData { get; set; }

        public class BillerDatum
        {
            public string billerCode { get; set; }
            public string billerName { get; set; }
            public string providerImage { get; set; }
            public List<Validation> validations { get; set; }
        }

        public class Validation
        {
            public int minLength { get; set; }
            public int maxLength { get; set; }
            public int isNum { get; set; }
            public int isMobile { get; set; }
            public string convenienceFee { get; set; }
        }
    }
}

namespace DirectPay.IPG.Models
{
    public class InitialAddCardData
    {
        public string callback_url { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string sequence_no { get; set; }
    }

    public class InitialCardPaymentData
    {
        public string cardID { get; set; }
        public string walletID { get; set; }
        public string sequenceNo { get; set; }
        public string currency { get; set; }
        public string amount { get; set; }
        public string submerchant { get; set; }
    }

    public class InitialGet3DSPaymentPayloadData
    {
        public string tranType { get; set; }
        public string email { get; set; }
        public long tranId { get; set; }
        public string card_id { get; set; }
        public string wallet_id { get; set; }
        public string trace_no { get; set; }
        public string currency { get; set; }
        public string amount { get; set; }
        public string cvv { get; set; }
    }

    /// <summary>
    /// What the gateway posts to a 3-D Secure callback once the card holder has finished.
    /// </summary>
    public class _3DSPaymentServerResponse
    {
        public string status { get; set; }
        public CardTransaction transaction { get; set; }
    }

    public class CardTransaction
    {
        public string id { get; set; }
        public string status { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// What the gateway posts, base64 encoded, to the add-card callback.
    /// </summary>
    public class AddCardServerResponse
    {
        public int status { get; set; }
        public string walletId { get; set; }
    }

    public class CardData
    {
        public string card_id { get; set; }
        public string card_brand { get; set; }
        public string masked_card_number { get; set; }
    }
}
