// Stand-in for the DirectPay card gateway client (DirectPay.IPG): a plain in-memory gateway that
// keeps wallets, their cards and the card payments made on them, so that the app's card, payment,
// void and refund flows run without the real gateway. Its pages (add card, 3-D Secure) are not
// shown; each answer carries what the gateway would post back to the callback instead.
using System.Collections.Concurrent;
using System.Globalization;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;
using DirectPay.IPG.Models;
using Newtonsoft.Json;

namespace DirectPay.IPG
{
    public class DPIPGConfiguration
    {
        /// <summary>
        /// The server's add-card callback; the user id is appended to it.
        /// </summary>
        public string CallbackURL { get; set; }
    }

    public class DPIPGService
    {
        private class Payment
        {
            public string Id, WalletId, CardId, Currency, Status = "SUCCESS";
            public decimal Amount, Refunded;
            public bool Voided;
        }

        private static readonly ConcurrentDictionary<string, List<CardData>> _wallets = new();
        private static readonly ConcurrentDictionary<string, string> _walletOfCallback = new();
        private static readonly ConcurrentDictionary<string, Payment> _payments = new();

        /// <summary>
        /// Opens the add-card page for the user of the callback: the card that page takes goes into
        /// the user's wallet (a new one for a new user), and the answer holds the base64 JSON the
        /// gateway then posts to the callback.
        /// </summary>
        public DPSIBaseResponse GetAddCardPayload(InitialAddCardData data)
        {
            if (string.IsNullOrEmpty(data.callback_url) || string.IsNullOrEmpty(data.sequence_no))
                return DPSIBaseResponse.Fail(400, "400", "callback_url and sequence_no are required");
            string walletId = _walletOfCallback.GetOrAdd(data.callback_url, _ => Guid.NewGuid().ToString("N")[..16]);
            var card = new CardData
            {
                card_id = Guid.NewGuid().ToString("N")[..16],
                card_brand = "VISA",
                masked_card_number = "4111 **** **** " + Random.Shared.Next(1000, 10000)
            };
            lock (_wallets)
                _wallets.GetOrAdd(walletId, _ => new List<CardData>()).Add(card);
            string callbackData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(new AddCardServerResponse { status = 200, walletId = walletId })));
            return DPSIBaseResponse.Ok(new
            {
                page = "add-card",
                data.sequence_no,
                data.callback_url,
                card_id = card.card_id,
                callback_data = callbackData
            });
        }

        public DPSIBaseResponse GetCardList(string walletId)
        {
            if (walletId == null || !_wallets.TryGetValue(walletId, out var cards))
                return DPSIBaseResponse.Fail(404, "404", "Wallet not found");
            lock (_wallets)
                return DPSIBaseResponse.Ok(new SuccessCardListData { walletId = walletId, card_list = cards.ToList() });
        }

        public DPSIBaseResponse DeleteCard(string cardId)
        {
            lock (_wallets)
            {
                foreach (var cards in _wallets.Values)
                    if (cards.RemoveAll(c => c.card_id == cardId) > 0)
                        return DPSIBaseResponse.Ok(new { card_id = cardId, deleted = true });
            }
            return DPSIBaseResponse.Fail(404, "404", "Card not found");
        }

        public DPSIBaseResponse DoCardPayment(InitialCardPaymentData data)
        {
            var refusal = Charge(data.walletID, data.cardID, data.currency, data.amount, out var payment);
            if (refusal != null)
                return refusal;
            return DPSIBaseResponse.Ok(new SuccessCardPaymentData
            {
                transaction = new CardTransaction { id = payment.Id, status = payment.Status, description = "Approved: " + data.sequenceNo }
            });
        }

        /// <summary>
        /// Starts a 3-D Secure payment for the local transaction tranId: the card is charged and the
        /// answer holds the page data and the _3DSPaymentServerResponse JSON the gateway posts to
        /// the callback when the card holder is done.
        /// </summary>
        public DPSIBaseResponse Get3DSSession(InitialGet3DSPaymentPayloadData data)
        {
            var refusal = Charge(data.wallet_id, data.card_id, data.currency, data.amount, out var payment);
            if (refusal != null)
                return refusal;
            var callback = new _3DSPaymentServerResponse
            {
                status = payment.Status,
                transaction = new CardTransaction { id = payment.Id, status = payment.Status, description = "3DS approved: " + data.trace_no }
            };
            return DPSIBaseResponse.Ok(new
            {
                page = "3ds",
                data.tranType,
                data.tranId,
                data.trace_no,
                html = $"<html><body>3-D Secure for {data.amount} {data.currency}</body></html>",
                callback_payload = JsonConvert.SerializeObject(callback)
            });
        }

        public DPSIBaseResponse VoidPayment(string ipgTransactionId, string description, string submerchant)
        {
            if (ipgTransactionId == null || !_payments.TryGetValue(ipgTransactionId, out var payment))
                return DPSIBaseResponse.Fail(404, "404", "Payment not found");
            lock (payment)
            {
                if (payment.Voided)
                    return DPSIBaseResponse.Fail(400, "400", "Payment already voided");
                payment.Voided = true;
            }
            return DPSIBaseResponse.Ok(new SuccessVoidRefundData { status = "VOIDED", transactionId = "V" + payment.Id });
        }

        public DPSIBaseResponse RefundPayment(string ipgTransactionId, string amount, string description, string submerchant)
        {
            if (ipgTransactionId == null || !_payments.TryGetValue(ipgTransactionId, out var payment))
                return DPSIBaseResponse.Fail(404, "404", "Payment not found");
            if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value <= 0)
                return DPSIBaseResponse.Fail(400, "400", "Invalid refund amount");
            lock (payment)
            {
                if (payment.Voided || payment.Refunded + value > payment.Amount)
                    return DPSIBaseResponse.Fail(400, "400", "Refund exceeds the paid amount");
                payment.Refunded += value;
            }
            return DPSIBaseResponse.Ok(new SuccessVoidRefundData { status = "REFUNDED", transactionId = "R" + payment.Id });
        }

        /// <summary>
        /// What has been charged through the wallet, less voids and refunds.
        /// </summary>
        public Task<object> GetMobileWalletBalance(string walletId)
        {
            var payments = _payments.Values.Where(p => p.WalletId == walletId && !p.Voided);
            return Task.FromResult<object>(new { walletId, spent = payments.Sum(p => p.Amount - p.Refunded) });
        }

        private static DPSIBaseResponse Charge(string walletId, string cardId, string currency, string amount, out Payment payment)
        {
            payment = null;
            if (walletId == null || !_wallets.TryGetValue(walletId, out var cards))
                return DPSIBaseResponse.Fail(404, "404", "Wallet not found");
            lock (_wallets)
                if (!cards.Any(c => c.card_id == cardId))
                    return DPSIBaseResponse.Fail(404, "404", "Card not found in the wallet");
            if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value <= 0)
                return DPSIBaseResponse.Fail(400, "400", "Invalid amount");
            payment = new Payment { Id = Guid.NewGuid().ToString("N")[..16], WalletId = walletId, CardId = cardId, Currency = currency, Amount = value };
            _payments[payment.Id] = payment;
            return null;
        }
    }
}
