// Stand-in for the DirectPay biller client (DirectPay.Biller): billers come from the small
// catalogue below, account numbers are checked against each biller's rules, and bill payments are
// recorded in memory under their trace.
using System.Collections.Concurrent;
using System.Globalization;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;

namespace DirectPay.Biller
{
    public class BillerConfiguration
    {
    }

    public class BillerAPIService
    {
        private record CatalogueBiller(string Category, string Code, string Name, int MinLength, int MaxLength, bool Numeric, bool Mobile, string Fee);

        private static readonly CatalogueBiller[] _catalogue =
        {
            new("Electricity", "ELEC01", "City Electricity", 10, 10, true, false, "0"),
            new("Water", "WATR01", "National Water Supply", 8, 12, true, false, "0"),
            new("Mobile", "MOBI01", "Metro Mobile", 9, 10, true, true, "25"),
            new("Television", "TV0001", "Sky Vision TV", 6, 16, false, false, "0"),
        };

        private static readonly ConcurrentDictionary<string, SuccessCheckPaymentData> _payments = new();

        public DPSIBaseResponse GetBillCatogories()
        {
            return DPSIBaseResponse.Ok(new SuccessCategoryData
            {
                categoryData = _catalogue.Select(b => b.Category).Distinct().Select(c => new SuccessCategoryData.CategoryDatum { category = c }).ToList()
            });
        }

        public DPSIBaseResponse GetBillers(string categoryId)
        {
            var billers = _catalogue.Where(b => b.Category == categoryId).ToList();
            if (billers.Count == 0)
                return DPSIBaseResponse.Fail(404, "404", "Unknown category");
            return DPSIBaseResponse.Ok(new SuccessBillerData
            {
                billerData = billers.Select(b => new SuccessBillerData.BillerDatum
                {
                    billerCode = b.Code,
                    billerName = b.Name,
                    validations = new List<SuccessBillerData.Validation>
                    {
                        new() { minLength = b.MinLength, maxLength = b.MaxLength, isNum = b.Numeric ? 1 : 0, isMobile = b.Mobile ? 1 : 0, convenienceFee = b.Fee }
                    }
                }).ToList()
            });
        }

        public DPSIBaseResponse ValidateAccount(string billerCode, string accountNo)
        {
            string error = Check(billerCode, accountNo);
            return error == null ? DPSIBaseResponse.Ok(new { billerCode, accountNo, valid = true }) : DPSIBaseResponse.Fail(400, "400", error);
        }

        public DPSIBaseResponse BillPayment(string billerCode, string accountNumber, string amount, string trace)
        {
            string error = Check(billerCode, accountNumber)
                ?? (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value <= 0 ? "Invalid amount" : null)
                ?? (string.IsNullOrEmpty(trace) || _payments.ContainsKey(trace) ? "Invalid or repeated trace" : null);
            if (error != null)
                return DPSIBaseResponse.Fail(400, "400", error);
            var payment = new SuccessCheckPaymentData { transactionStatus = "SUCCESS", transactionId = "BIL" + Guid.NewGuid().ToString("N")[..12] };
            _payments[trace] = payment;
            return DPSIBaseResponse.Ok(new SuccessBillPaymentData { transactionId = payment.transactionId });
        }

        public DPSIBaseResponse CheckPaymentStatus(string trace)
        {
            if (trace == null || !_payments.TryGetValue(trace, out var payment))
                return DPSIBaseResponse.Fail(404, "404", "No payment with this trace");
            return DPSIBaseResponse.Ok(payment);
        }

        private static string Check(string billerCode, string accountNo)
        {
            var biller = _catalogue.FirstOrDefault(b => b.Code == billerCode);
            if (biller == null)
                return "Unknown biller";
            if (string.IsNullOrEmpty(accountNo) || accountNo.Length < biller.MinLength || accountNo.Length > biller.MaxLength)
                return "Account number length is invalid";
            if (biller.Numeric && !accountNo.All(char.IsDigit))
                return "Account number must be numeric";
            return null;
        }
    }
}
