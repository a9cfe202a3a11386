/*
 * Groups the charge breakdown of a card payment as one flat record. It holds the exchange and IPG
 * rates, the IPG commission, bank charge and refund commission, the amount received in LKR and the
 * charge amount, with card brand and currency code.
 */
namespace WelreRix.Data
{
    public class BillerFinalCommisionDeductionData
    {
        public string? card_brand { get; set; }
        public double exchange_rate_lkr { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double refund_commission { get; set; }
        public double beneficiary_received_amount_lkr { get; set; }
        public double charge_amount { get; set; }
        public string currency_code { get; set; }
    }
}
