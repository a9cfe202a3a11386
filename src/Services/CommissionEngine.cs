/*
 * Computes fee breakdowns for four payment flows (biller, CEFT, Thyaga, eChannelling) from a card
 * payment amount. Each method loads the provider row and a currency row for the provider bank code
 * from the injected database context, then picks the provider's IPG rate by card brand. It then
 * either grosses an LKR amount up into a charge in the currency row's currency, or deducts fees
 * from a foreign charge and converts the rest to LKR. Rates are percentages and charges flat
 * amounts stored on those rows. The methods only read from the database and share no state beyond
 * the context.
 */
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace WelreRix.Services
{
    public class CommissionEngine : ICommissionEngine
    {
        /// <summary>
        /// Database context supplied through the constructor; it is read here only through
        /// IPGProviders and IPGCurrencies.
        /// </summary>
        private IApplicationDBContext _dbContext;

        public CommissionEngine(IApplicationDBContext dBContext)
        {
            _dbContext = dBContext;
        }

        public async Task<BillerFinalCommisionDeductionData> BillerCommissionDeduction(BillerInitialCommisionDeductionData initialData)
        {
            IPGProvider provider = null;
            IPGCurrency currency = null;

            // First throws InvalidOperationException if no provider row matches the bank code; the
            // currency lookups below behave the same way.
            provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == initialData.providerBankCode).First();
            // An LKR amount is what the beneficiary must receive, so the charge is worked out with
            // the provider's USD row, and charge_amount and currency_code come out in USD.
            if (initialData.currency == "LKR")
            {
                currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == "USD").First();
            }
            else
            {
                currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == initialData.currency).First();
            }

            var rate = currency.settlement_rate;
            double ipgCommission, ipgRate;

            // The brand match is exact and case-sensitive; any brand other than MASTERCARD or
            // VISA, including null, gets the AMEX rate.
            if (initialData.cardBrand == "MASTERCARD")
            {
                ipgRate = provider.ipg_rate_mastercard;
            }
            else if (initialData.cardBrand == "VISA")
            {
                ipgRate = provider.ipg_rate_visa;
            }
            else
            {
                ipgRate = provider.ipg_rate_amex;
            }
            double refundCommission;

            // These three biller codes carry no refund commission; every other biller uses the
            // provider's refund_commission percentage.
            if (initialData.billerCode == "CEBU004900" || initialData.billerCode == "LECU004900" || initialData.billerCode == "NWSU004900")
            {
                refundCommission = 0.0d;
            }
            else
            {
                refundCommission = provider.refund_commission;
            }

            if (initialData.currency == "LKR")
            {
                // Grosses the LKR amount up so that, after the refund percentage is taken and the
                // sum is converted at rate, the beneficiary still gets amount; for example, 10000
                // LKR with refund 1 and rate 300 gives 1000000 / 29700 = 33.6700.
                var chargeAmount1 = (initialData.amount * 100) / ((100 - refundCommission) * rate);
                // Dividing by (100 - ipgRate) makes the IPG fee on the final charge equal the
                // added part: with ipgRate 3 the multiplier is 100/97, and the charge times 0.97
                // returns the pre-fee sum.
                var multiplier2 = 100 / (100 - ipgRate);
                var chargeAmount2 = (chargeAmount1 + currency.bank_charge) * multiplier2;
                // Rounding toward positive infinity keeps the charge from falling short by a
                // fraction of a cent; continuing the example with bank charge 0.5, (33.6700 + 0.5)
                // * 100/97 = 35.2268 becomes 35.23, and the commission is 35.23 * 3 / 100 =
                // 1.0569.
                chargeAmount2 = Math.Round(chargeAmount2, 2, MidpointRounding.ToPositiveInfinity);
                ipgCommission = (chargeAmount2 * ipgRate) / 100;

                return new BillerFinalCommisionDeductionData()
                {
                    card_brand = initialData.cardBrand,
                    exchange_rate_lkr = rate,
                    ipg_rate = ipgRate,
                    ipg_commission = Math.Round(ipgCommission, 4),
                    bank_charge = currency.bank_charge,
                    refund_commission = refundCommission,
                    beneficiary_received_amount_lkr = Math.Round(initialData.amount, 2),
                    charge_amount = chargeAmount2,
                    currency_code = currency.currency_code

                };
            }
            else
            {
                // For a foreign currency the amount is what the card is charged, and fees come off
                // it in that currency; for example, 100 USD at ipgRate 3 with bank charge 0.5
                // leaves 100 - 3.5 = 96.5.
                var ipgCommission2 = initialData.amount * (ipgRate / 100);
                var chargeAmount1 = initialData.amount - (ipgCommission2 + currency.bank_charge);

                // The refund commission is deducted, as in the LKR branch.
                var multiplier = (1 - (refundCommission / 100));
                // Continuing the example, refund 1 and rate 300 give 96.5 * 0.99 * 300 = 28660.5
                // LKR for the beneficiary, while charge_amount stays the original amount.
                var result = (chargeAmount1 * multiplier) * rate;

                return new BillerFinalCommisionDeductionData()
                {
                    card_brand = initialData.cardBrand,
                    exchange_rate_lkr = rate,
                    ipg_rate = ipgRate,
                    ipg_commission = Math.Round(ipgCommission2, 4),
                    bank_charge = currency.bank_charge,
                    refund_commission = refundCommission,
                    beneficiary_received_amount_lkr = Math.Round(result, 2),
                    charge_amount = Math.Round(initialData.amount, 2),
                    currency_code = currency.currency_code
                };
            }
        }


        /// <summary>
        /// The display flag selects the currency row's transaction_rate in place of settlement_rate
        /// on the paths that read the row; it has no effect when an actual exchange rate is
        /// supplied.
        /// </summary>
        public async Task<CEFTFinalCommisionDeductionData> CEFTCommissionDeduction(CEFTInitialCommisionDeductionData initialData, bool display = false)
        {
            IPGProvider provider = null;
            IPGCurrency currency = null;

            provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == initialData.providerBankCode).First();
            if (initialData.currency == "LKR")
            {
                currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == "USD").First();
            }
            else
            {
                currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == initialData.currency).First();
            }
            double rate, ipgRate, convenienceFee = 0.0d;

            // A completed non-instant transfer reuses the rate carried in initialData and adds no
            // convenience fee; every other case reads the rate from the currency row, and INSTANT
            // transfers add that row's convenience_fee.
            if(initialData.actual_fund_transfer == true)
            {
                if(initialData.tran_type != CEFTTransactionTypes.INSTANT)
                    rate = initialData.actual_exchange_rate;
                else
                {
                    rate = currency.settlement_rate;
                    if (display == true)
                    {
                        rate = currency.transaction_rate;
                    }
                    if (initialData.tran_type == CEFTTransactionTypes.INSTANT)
                    {
                        convenienceFee = currency.convenience_fee;
                    }
                }
            }
            else
            {
                rate = currency.settlement_rate;
                if (display == true)
                {
                    rate = currency.transaction_rate;
                }
                if (initialData.tran_type == CEFTTransactionTypes.INSTANT)
                {
                    convenienceFee = currency.convenience_fee;
                }
            }

            double ipgCommission;

            if (initialData.cardBrand == "MASTERCARD")
            {
                ipgRate = provider.ipg_rate_mastercard;
            }
            else if (initialData.cardBrand == "VISA")
            {
                ipgRate = provider.ipg_rate_visa;
            }
            else
            {
                ipgRate = provider.ipg_rate_amex;
            }

            if (initialData.currency == "LKR")
            {
                // The LKR amount is converted at rate and the bank charge added before the IPG
                // gross-up; for example, 30000 LKR at rate 300 with bank charge 0.5 and ipgRate 3
                // gives 100.5 * 100/97 = 103.6082, which rounds up to 103.61 with a commission of
                // 3.1083.
                var chargeAmount1 = (initialData.amount / rate) + currency.bank_charge;
                var multiplier2 = 100 / (100 - ipgRate);
                var chargeAmount2 = chargeAmount1 * multiplier2;
                chargeAmount2 = Math.Round(chargeAmount2, 2, MidpointRounding.ToPositiveInfinity);
                ipgCommission = (chargeAmount2 * ipgRate) / 100;

                // In this branch convenience_fee is only reported; it is not part of
                // charge_amount.
                return new CEFTFinalCommisionDeductionData()
                {
                    card_brand = initialData.cardBrand,
                    exchange_rate_lkr = rate,
                    ipg_rate = ipgRate,
                    ipg_commission = Math.Round(ipgCommission, 4),
                    bank_charge = currency.bank_charge,
                    convenience_fee = convenienceFee,
                    beneficiary_received_amount_lkr = Math.Round(initialData.amount, 2),
                    charge_amount = chargeAmount2,
                    currency_code = currency.currency_code
                };
            }
            else
            {
                ipgCommission = initialData.amount * (ipgRate / 100);
                // In the foreign branch the convenience fee is deducted along with the IPG
                // commission and bank charge before conversion; for example, 100 at ipgRate 3 with
                // bank charge 0.5 and fee 1 leaves 95.5, which is 28650 LKR at rate 300.
                var chargeAmount1 = initialData.amount - (ipgCommission + currency.bank_charge + convenienceFee);
                var result = chargeAmount1 * rate;

                return new CEFTFinalCommisionDeductionData()
                {
                    card_brand = initialData.cardBrand,
                    exchange_rate_lkr = rate,
                    ipg_rate = ipgRate,
                    ipg_commission = Math.Round(ipgCommission, 4),
                    bank_charge = currency.bank_charge,
                    convenience_fee = convenienceFee,
                    beneficiary_received_amount_lkr = Math.Round(result, 2),
                    charge_amount = Math.Round(initialData.amount, 2),
                    currency_code = currency.currency_code
                };
            }
        }

        /// <summary>
        /// Looks up the currency row by initialData.currency as given, with no LKR-to-USD
        /// substitution, and reports a convenience fee of zero in every case.
        /// </summary>
        public async Task<ThyagaFinalCommisionDeductionData> ThyagaCommissionDeduction(ThyagaInitialCommisionDeductionData initialData)
        {
            IPGProvider provider = null;
            IPGCurrency currency = null;

            provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == initialData.providerBankCode).First();
            currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == initialData.currency).First();

            var rate = currency.settlement_rate;
            double convenienceFee = 0.0d;



            double ipgCommission;
            double ipgRate;
            if (initialData.cardBrand == "MASTERCARD")
            {
                ipgRate = provider.ipg_rate_mastercard;
            }
            else if (initialData.cardBrand == "VISA")
            {
                ipgRate = provider.ipg_rate_visa;
            }
            else
            {
                ipgRate = provider.ipg_rate_amex;
            }

            // Uses the same gross-up as the CEFT LKR path, but Math.Round here applies the default
            // midpoint rule (to even) instead of rounding up.
            var chargeAmount1 = (initialData.amount_lkr / rate) + currency.bank_charge;
            var multiplier2 = (100 / (100 - ipgRate));
            var chargeAmount2 = chargeAmount1 * multiplier2;
            chargeAmount2 = Math.Round(chargeAmount2, 2);
            // The commission is recovered from the rounded charge so that it absorbs the rounding,
            // and reduces to charge - amount_lkr/rate - bank_charge; for example, 30000 LKR at
            // rate 300 with bank charge 0.5 and ipgRate 3 gives a charge of 103.61 and a
            // commission of 103.61 - 100 - 0.5 = 3.11.
            ipgCommission = ((chargeAmount2 * rate) - initialData.amount_lkr) / rate - currency.bank_charge;


            return new ThyagaFinalCommisionDeductionData()
            {
                card_brand = initialData.cardBrand,
                exchange_rate_lkr = rate,
                ipg_rate = ipgRate,
                ipg_commission = Math.Round(ipgCommission, 4),
                bank_charge = currency.bank_charge,
                convenience_fee = convenienceFee,
                currency_code = initialData.currency,
                charge_amount = chargeAmount2
            };
        }

        /// <summary>
        /// Computes the same charge and commission as the Thyaga method, and also returns the LKR
        /// difference between the converted charge and amount_lkr.
        /// </summary>
        public async Task<EChannellingFinalCommisionDeductionData> EChannellingCommissionDeduction(EChannellingInitialCommisionDeductionData initialData)
        {
            IPGProvider provider = null;
            IPGCurrency currency = null;

            provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == initialData.providerBankCode).First();
            currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == initialData.providerBankCode).Where(x => x.currency_code == initialData.currency).First();

            var rate = currency.settlement_rate;
            double convenienceFee = 0.0d;



            double ipgCommission;
            double ipgRate;
            if (initialData.cardBrand == "MASTERCARD")
            {
                ipgRate = provider.ipg_rate_mastercard;
            }
            else if (initialData.cardBrand == "VISA")
            {
                ipgRate = provider.ipg_rate_visa;
            }
            else
            {
                ipgRate = provider.ipg_rate_amex;
            }


            var chargeAmount1 = ((initialData.amount_lkr / rate) + currency.bank_charge) * (100 / (100 - ipgRate));
            chargeAmount1 = Math.Round(chargeAmount1, 2);
            // The diff is the extra LKR the payer covers: a charge of 103.61 at rate 300 on 30000
            // LKR gives 31083 - 30000 = 1083, and the commission is 1083/300 - 0.5 = 3.11.
            var diff = (chargeAmount1 * rate) - initialData.amount_lkr;
            ipgCommission = diff / rate - currency.bank_charge;


            return new EChannellingFinalCommisionDeductionData()
            {
                card_brand = initialData.cardBrand,
                exchange_rate_lkr = rate,
                ipg_rate = ipgRate,
                ipg_commission = Math.Round(ipgCommission, 4),
                bank_charge = currency.bank_charge,
                convenience_fee = convenienceFee,
                currency_code = initialData.currency,
                charge_amount = chargeAmount1,
                amount_lkr = initialData.amount_lkr,
                additional_charge_lkr = Math.Round(diff, 2)
            };
        }
    }
}
