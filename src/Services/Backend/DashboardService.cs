/*
 * Builds dashboard statistics from four transaction tables plus the mobile user and country
 * tables. Each public method runs its own queries against the injected database context and wraps
 * an anonymous result object in a success response with HTTP 200. Transaction queries only count
 * or sum rows whose status equals TransactionStatus.SUCCESS, except CurrencyWiseTransactionValues,
 * which sums every CEFT row. The date-limited methods take a DashboardGetTransactionRequest, whose
 * range in days replaces or sets the lower date bound. The methods share no state beyond the two
 * injected fields, so they can be called in any order.
 */
using WelreRix.Models.Transaction;
using WelreRix.Requests.Backend;
using WelreRix.Services.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.EntityFrameworkCore;
using Logger_.NET_;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WelreRix.Models.Mobile;
using Newtonsoft.Json;

namespace WelreRix.Services.Backend
{
    public class DashboardService : IDashBoardService
    {
        /// <summary>
        /// Database context set once by the constructor and queried by every method; the queries
        /// run synchronously, and the only awaited call is the response builder.
        /// </summary>
        private Persistance.IApplicationDBContext _dbContext;
        private Log _log;

        public DashboardService(Persistance.IApplicationDBContext dBContext, Log log)
        {
            _dbContext = dBContext;
            _log = log;
        }

        /// <summary>
        /// Returns success-only counts for the four transaction kinds and the count of all mobile
        /// users. The one monetary figure, totalValue, is the sum of CEFT
        /// beneficiary_received_amount_lkr rounded to two places and turned into an "N"-formatted
        /// string, e.g. 1234567.891 becomes "1,234,567.89" under a culture that groups with commas.
        /// </summary>
        public async Task<BaseResponse> TotalCountsAndValues()
        {
            var ceftTransactions = _dbContext.CeftTransactions.Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Count();
            var bills = _dbContext.BillTransactions.Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).Count();
            var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).Count();
            var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).Count();
            var mobileUsers = _dbContext.MobileUsers.Count();
            var totalValue = Math.Round(_dbContext.CeftTransactions.Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Sum(x => x.beneficiary_received_amount_lkr), 2).ToString("N");

            return await BaseResponse.GenerateResponseAsync(new { ceftTransactions, bills, thyagaTransactions, echannellingTransactions, mobileUsers, totalValue }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        public async Task<BaseResponse> TotalTransactionValues(DashboardGetTransactionRequest request)
        {
            var fromDate = request.fromDate.Date;
            // The end bound is pushed to 23:59:59 of the end day, so the inclusive <= comparison
            // covers that whole day rather than stopping at its midnight.
            var toDate = request.toDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);

            // A nonzero range overrides both request dates. With range 7 the window runs from
            // midnight seven days ago to 23:59:59 today, which spans eight calendar days. A
            // negative range moves the start after today.
            if (request.range != 0)
            {
                fromDate = DateTime.Today.AddDays(-request.range).Date;
                toDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            // The four sums share the same window and success filter. Echannelling is summed over
            // total_lkr, while the other three use beneficiary_received_amount_lkr.
            var ceftTransactions = _dbContext.CeftTransactions.Where(x => x.created_at >= fromDate).Where(x => x.created_at <= toDate).Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Sum(x => x.beneficiary_received_amount_lkr);
            var bills = _dbContext.BillTransactions.Where(x => x.created_at >= fromDate).Where(x => x.created_at <= toDate).Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).Sum(x => x.beneficiary_received_amount_lkr);
            var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= fromDate).Where(x => x.created_at <= toDate).Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).Sum(x => x.beneficiary_received_amount_lkr);
            var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= fromDate).Where(x => x.created_at <= toDate).Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).Sum(x => x.total_lkr);

            // Each dataset entry carries a fixed id from 1 to 4 in the same product order. Its
            // value is a rounded, "N"-formatted string, not a number.
            return await BaseResponse.GenerateResponseAsync(new { dataset = new List<dynamic>() { new { id = 1, label = "Send Money", value = $"{Math.Round(ceftTransactions, 2).ToString("N")}" }, new { id = 2, label = "Bill Payment", value = $"{Math.Round(bills, 2).ToString("N")}" }, new { id = 3, label = "Thyaga", value = $"{Math.Round(thyagaTransactions, 2).ToString("N")}" }, new { id = 4, label = "Echannelling", value = $"{Math.Round(echannellingTransactions, 2).ToString("N")}" } } }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Produces six monthly success counts per product, covering the current month and the five
        /// before it, oldest first. The labels and every series data list are index-aligned.
        /// </summary>
        public async Task<BaseResponse> GetTotalTransactionsByMonth()
        {
            List<DateTime> datesList = new List<DateTime>();

            // The loop steps from i = 0, the current month, back to i = 5. AddMonths may clamp the
            // day, for example the 31st landing on the 30th, but only the year and month are used
            // afterwards.
            for (int i = 0; i < 6; i++)
            {
                datesList.Add(DateTime.Now.AddMonths(-i));
            }
            // Reversing puts the months in chronological order, so the first label and the first
            // data point belong to the oldest month.
            datesList.Reverse();

            List<string> labels = new List<string>();

            // The series order here must match the index order of the Add calls further down: 0 is
            // CEFT, 1 bills, 2 Thyaga, 3 Echannelling.
            List<TranPerMonthData> datasets = new List<TranPerMonthData>() { new TranPerMonthData { name = "Send Money", data = new List<int>() }, new TranPerMonthData { name = "Bill Payment", data = new List<int>() }, new TranPerMonthData { name = "Thyaga Gifts", data = new List<int>() }, new TranPerMonthData { name = "Echannelling", data = new List<int>() } };

            foreach (var dateTime in datesList)
            {
                var firstDayOfMonth = new DateTime(dateTime.Year, dateTime.Month, 1);
                // The first day plus one month minus one day gives the month's last day, which is
                // then set to 23:59:59. For a 30-day month that is day 30 at 23:59:59, matching
                // the inclusive <= filter.
                var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);

                labels.Add(firstDayOfMonth.Date.ToMonthName());

                var ceftTransactions =  _dbContext.CeftTransactions.Where(x => x.created_at >= firstDayOfMonth).Where(x => x.created_at <= lastDayOfMonth).Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Count();
                var bills =  _dbContext.BillTransactions.Where(x => x.created_at >= firstDayOfMonth).Where(x => x.created_at <= lastDayOfMonth).Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).Count();
                var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= firstDayOfMonth).Where(x => x.created_at <= lastDayOfMonth).Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).Count();
                var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= firstDayOfMonth).Where(x => x.created_at <= lastDayOfMonth).Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).Count();

                datasets[0].data.Add(ceftTransactions);
                datasets[1].data.Add(bills);
                datasets[2].data.Add(thyagaTransactions);
                datasets[3].data.Add(echannellingTransactions);
            }

            return await BaseResponse.GenerateResponseAsync(new { datasets, labels }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns parallel lists of country names and user counts, one entry per distinct country
        /// value stored on mobile users. Each distinct value costs two further queries: a count and
        /// a lookup in Countries by code.
        /// </summary>
        public async Task<BaseResponse> GetAppUsersByCountry()
        {
            List<string> countries = new List<string>();
            List<int> counts = new List<int>();

            var distinctCountries = _dbContext.MobileUsers.Select(x => x.country).Distinct().ToList();

            foreach (var item in distinctCountries)
            {
                var count = _dbContext.MobileUsers.Where(x => x.country == item).Count();
                var country = _dbContext.Countries.Where(x => x.code == item).FirstOrDefault();
                // A code with no matching Countries row is labelled "Unknown". Several unmatched
                // codes each get their own "Unknown" entry instead of being merged.
                var ciuntryName = country == null ? "Unknown" : country.name;

                countries.Add(ciuntryName);
                counts.Add(count);
            }

            return await BaseResponse.GenerateResponseAsync(new { countries, counts }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// For each distinct CEFT currency code, sums the amount field over every CEFT row of that
        /// code, with no status filter, and rounds the result to two places. The currencies and
        /// totalValues lists stay index-aligned.
        /// </summary>
        public async Task<BaseResponse> CurrencyWiseTransactionValues()
        {
            List<string> currencies = new List<string>();
            List<double> totalValues = new List<double>();

            currencies = _dbContext.CeftTransactions.Select(x => x.currency_code).Distinct().ToList();

            foreach (var item in currencies)
            {
                var totalValue = _dbContext.CeftTransactions.Where(x => x.currency_code == item).Sum(x => x.amount);
                totalValues.Add(Math.Round(totalValue, 2));
            }

            return await BaseResponse.GenerateResponseAsync(new { currencies, totalValues }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Same success counts as TotalCountsAndValues, returned as a fixed label list and a
        /// matching list. The integer counts are widened to double when added.
        /// </summary>
        public async Task<BaseResponse> OverallTransactionCounts()
        {
            List<string> labels = new List<string>() { "Send Money", "Bill Payment", "Thyaga", "Echannelling" };
            List<double> counts = new List<double>();

            var ceftTransactions = _dbContext.CeftTransactions.Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Count();
            var bills = _dbContext.BillTransactions.Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).Count();
            var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).Count();
            var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).Count();

            counts.Add(ceftTransactions);
            counts.Add(bills);
            counts.Add(thyagaTransactions);
            counts.Add(echannellingTransactions);

            return await BaseResponse.GenerateResponseAsync(new { labels, counts }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Counts successful rows per product with created_at at or after midnight range days ago.
        /// No upper bound is applied, so range 0 means everything since midnight today, and rows
        /// with later timestamps are included. These labels differ from those used by the other
        /// methods.
        /// </summary>
        public async Task<BaseResponse> GetTransactionCount(DashboardGetTransactionRequest request)
        {
            var counts = new List<int>();
            List<string> labels = new List<string>();

            var ceftTransactions = _dbContext.CeftTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).Count(); ;
            labels.Add("Send Money");
            counts.Add(ceftTransactions);

            var bills = _dbContext.BillTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).Count();
            labels.Add("Bill Transactions");
            counts.Add(bills);

            var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).Count();
            labels.Add("Thyaga Transactions");
            counts.Add(thyagaTransactions);

            var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).Count();
            labels.Add("E-Channelling Transactions");
            counts.Add(echannellingTransactions);

            return await BaseResponse.GenerateResponseAsync(new { labels, counts }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Uses the same open-ended window and success filter as GetTransactionCount but returns
        /// summed values. Matching rows are loaded into memory and added up in loops, so an empty
        /// window yields 0.0 for that product. The list named counts holds these values,
        /// index-aligned with labels.
        /// </summary>
        public async Task<BaseResponse> GetTransactionValue(DashboardGetTransactionRequest request)
        {
            var counts = new List<double>();
            List<string> labels = new List<string>();

            var ceftTransactions = _dbContext.CeftTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.ceft_payment_status == TransactionStatus.SUCCESS).ToList();
            var bills = _dbContext.BillTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.bill_payment_status == TransactionStatus.SUCCESS).ToList();
            var thyagaTransactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.thyaga_payment_status == TransactionStatus.SUCCESS).ToList();
            var echannellingTransactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= DateTime.Today.AddDays(-request.range)).Where(x => x.ec_booking_status == TransactionStatus.SUCCESS).ToList();

            double totalCeftValue = 0.0;
            double totalBillValue = 0.0;
            double totalThyagaValue = 0.0;
            double totalEchannellingValue = 0.0;

            foreach (var ceftTransaction in ceftTransactions)
            {
                totalCeftValue += ceftTransaction.beneficiary_received_amount_lkr;
            }
            labels.Add("Send Money");
            counts.Add(totalCeftValue);

            foreach (var bill in bills)
            {
                totalBillValue += bill.beneficiary_received_amount_lkr;
            }
            labels.Add("Bill Transactions");
            counts.Add(totalBillValue);

            foreach (var thyagaTransaction in thyagaTransactions)
            {
                totalThyagaValue += thyagaTransaction.beneficiary_received_amount_lkr;
            }
            labels.Add("Thyaga Transactions");
            counts.Add(totalThyagaValue);

            foreach (var echannellingTransaction in echannellingTransactions)
            {
                // As in TotalTransactionValues, Echannelling contributes total_lkr rather than
                // beneficiary_received_amount_lkr.
                totalEchannellingValue += echannellingTransaction.total_lkr;
            }
            labels.Add("E-Channelling Transactions");
            counts.Add(totalEchannellingValue);

            return await BaseResponse.GenerateResponseAsync(new { labels, counts }, ResponseCode.Success, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// One chart series for GetTotalTransactionsByMonth. The name is the product label, and
        /// data holds one count per month in the same order as that method's labels list.
        /// </summary>
        private class TranPerMonthData
        {
            public string name { get; set; }
            public List<int> data { get; set; }
        }
    }
}
