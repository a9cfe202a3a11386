/*
 * Groups the charge breakdown of a CEFT payment as one flat record. It has the same rate,
 * commission, bank charge, received amount and charge amount fields as the biller breakdown, but a
 * convenience fee in place of the refund commission.
 */
namespace WelreRix.Data
{
    public class CEFTFinalCommisionDeductionData
    {
        public string? card_brand { get; set; }
        public double exchange_rate_lkr { get; set; }
        public double ipg_rate { get; set; }
        public double ipg_commission { get; set; }
        public double bank_charge { get; set; }
        public double convenience_fee { get; set; }
        public double beneficiary_received_amount_lkr { get; set; }
        public double charge_amount { get; set; }
        public string? currency_code { get; set; }
    }
}
