/*
 * Groups a list of IPGCurrencyData entries under one provider bank code.
 */
using System.Collections.Generic;
namespace WelreRix.Data{
    class IPGCurrencyCR {
        public string provider_bank_code { get; set; }
        public List<IPGCurrencyData> currencies { get; set; }
    }
}
