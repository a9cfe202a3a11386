/*
 * Bundles a card id, currency, amount, biller code, card brand and provider bank code. Every field
 * but the double amount may be null.
 */
namespace WelreRix.Data
{
    public class BillerInitialCommisionDeductionData
    {
        public string? cardID { get; set; }
        public string? currency { get; set; }
        public double amount { get; set; }
        public string? billerCode { get; set; }
        public string? cardBrand { get; set; }
        public string? providerBankCode { get; set; }
    }
}
