/*
 * Carries the rates, fees and amounts of a card charge, both in LKR and in the charge currency. It
 * has no logic, so how the fields relate is decided wherever it is filled.
 */
namespace WelreRix.Data{
    public class EChannellingFinalCommisionDeductionData
    {
        public string card_brand { get; set; }
        public double exchange_rate_lkr { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double convenience_fee { get; set; }
        public double amount_lkr { get; set; }
        public double additional_charge_lkr { get; set; }
        public string currency_code { get; set; }
        public double charge_amount { get; set; }
    }
}
