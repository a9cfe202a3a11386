/*
 * Carries the rates, fees and charge amount of a card charge. Unlike the EChannelling variant, it
 * has no LKR amount fields.
 */
namespace WelreRix.Data{
    public class ThyagaFinalCommisionDeductionData
    {
        public string card_brand { get; set; }
        public double exchange_rate_lkr { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double convenience_fee { get; set; }
        public string currency_code { get; set; }
        public double charge_amount { get; set; }
    }
}
