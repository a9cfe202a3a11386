/*
 * Groups the card, currency, LKR amount, card brand and provider bank code as plain properties,
 * with no logic.
 */
namespace WelreRix.Data{
    public class EChannellingInitialCommisionDeductionData
    {
        public string cardID { get; set; }
        public string currency { get; set; }
        public double amount_lkr { get; set; }
        public string cardBrand { get; set; }
        public string providerBankCode { get; set; }
    }
}
