/*
 * Holds the rates and fees for one provider bank and currency. disabled is an int flag rather than
 * a bool.
 */
namespace WelreRix.Data{
    public class IPGCurrencyData
    {
        public string provider_bank_code { get; set; }
        public string currency_code { get; set; }
        public double transaction_rate { get; set; }
        public double settlement_rate { get; set; }
        public double bank_charge { get; set; }
        public double convenience_fee { get; set; }

        public int disabled { get; set; }
    }
}
