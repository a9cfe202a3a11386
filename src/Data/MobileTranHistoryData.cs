/*
 * One entry in a mobile transaction history. It holds identifiers, status, account and currency,
 * an Amount kept as text, refund flags, and an untyped Data object for any extra payload the entry
 * carries.
 */
using System;
namespace WelreRix.Data{
    class MobileTranHistoryData{
        public long Id { get; set; }
        public string HistoryType { get; set; }
        public string Reference { get; set; }
        public string Status { get; set; }
        public string Account { get; set; }
        public string CurrencyCode { get; set; }
        public string Amount { get; set; }
        public string SenderCard { get; set; }
        public DateTime Date { get; set; }
        public bool RefundRequested { get; set; }
        public bool InvalidAccount { get; set; }
        public bool CanRefund { get; set; }
        public bool Refunded { get; set; }
        public object Data { get; set; }
    }
}
