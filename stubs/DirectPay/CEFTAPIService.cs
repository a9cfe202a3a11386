// Stand-in for the DirectPay CEFT client (DirectPay.CEFT): bank transfers are recorded in memory
// under their trace, and a transfer a bank would refuse (an account number that is not all digits,
// an amount not above zero) is answered with success false and the reason.
using System.Collections.Concurrent;
using System.Globalization;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;

namespace DirectPay.CEFT
{
    public class CEFTConfiguration
    {
    }

    public class CEFTAPIService
    {
        private static readonly ConcurrentDictionary<string, SuccessTransactionStatusData> _transfers = new();

        public DPSIBaseResponse FundTransfer(string beneficiaryId, string beneficiaryName, string bankCode, string accountNumber, string amount, string trace)
            => Transfer(bankCode, accountNumber, amount, trace);

        public DPSIBaseResponse InstantFundTransfer(string email, string beneficiaryName, string bankCode, string accountNumber, string amount, string trace)
            => Transfer(bankCode, accountNumber, amount, trace);

        /// <summary>
        /// The recorded state of a transfer; code 5000 when no transfer has that trace.
        /// </summary>
        public DPSIBaseResponse TransactionStatus(string trace, bool isInstant)
        {
            if (trace == null || !_transfers.TryGetValue(trace, out var status))
                return DPSIBaseResponse.Fail(404, "5000", "No such transaction request");
            return DPSIBaseResponse.Ok(status);
        }

        private static DPSIBaseResponse Transfer(string bankCode, string accountNumber, string amount, string trace)
        {
            if (string.IsNullOrEmpty(trace))
                return DPSIBaseResponse.Fail(400, "400", "Trace is required");
            string refusal = string.IsNullOrWhiteSpace(accountNumber) || !accountNumber.All(char.IsDigit) ? "Invalid account number"
                : string.IsNullOrWhiteSpace(bankCode) ? "Invalid bank code"
                : !decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value <= 0 ? "Invalid amount"
                : null;
            var status = new SuccessTransactionStatusData
            {
                transactionStatus = refusal == null ? "SUCCESS" : "FAILED",
                transactionId = "CEFT" + Guid.NewGuid().ToString("N")[..12]
            };
            _transfers[trace] = status;
            return DPSIBaseResponse.Ok(new SuccessFundTransferData
            {
                success = refusal == null,
                resultDescription = refusal ?? "Transfer completed",
                transactionId = status.transactionId
            });
        }
    }
}
