/*
 * Bundles a card id, transaction type, currency, amount, card brand, provider bank code and
 * account type.
 */
namespace WelreRix.Data
{
    public class CEFTInitialCommisionDeductionData
    {
        public string? cardID { get; set; }
        public string? tran_type { get; set; }
        public string? currency { get; set; }
        public double amount { get; set; }        
        public string? cardBrand { get; set; }
        public string? providerBankCode { get; set; }
        /// <summary>
        /// These two are value types, so when a sender omits them they read as false and 0 rather
        /// than null.
        /// </summary>
        public bool actual_fund_transfer { get; set; }
        public double actual_exchange_rate { get; set; }
        public string? accountType { get; set; }
    }
}
