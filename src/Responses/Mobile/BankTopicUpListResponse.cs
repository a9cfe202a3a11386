/*
 * Wraps the given bank list under the key bankTopupDetails and passes it to GenerateResponseInt.
 * BankResponse only holds a bank code, a branch code and a product list, all set through its
 * constructor.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models.Mobile;
using System.Net;

namespace WelreRix.Responses.Mobile
{
    internal class BankTopicUpListResponse : BaseResponse
    {
        public BankTopicUpListResponse(List<BankResponse> banks, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            var responseObj = new { bankTopupDetails = banks };
            GenerateResponseInt(responseObj, responseCode, statusCode);
        }
    }

    /// <summary>
    /// Although it derives from BaseResponse, this constructor only assigns the three properties
    /// and builds no response of its own.
    /// </summary>
    internal class BankResponse: BaseResponse
    {
        public string bankCode { get; set; }
        public string branchCode { get; set; }
        public List<SubBankProductResponse> products { get; set; }

        public BankResponse(string bankCode, string branchCode, List<SubBankProductResponse> products)
        {
            this.bankCode = bankCode;
            this.branchCode = branchCode;
            this.products = products;
        }
    }
}
