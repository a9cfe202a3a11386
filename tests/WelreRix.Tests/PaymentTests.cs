/*
 * Exercises the payment routes end to end: each test registers a fresh mobile user, adds a card,
 * posts requests through the app and back-office APIs, and checks both the replies and the rows
 * stored in the database. Every test class in the "app" collection shares one AppFactory, so each
 * query here is narrowed by the test's own user id, NIC or account number. The Db helper reads or
 * changes rows directly between requests. ThreeDS finishes each 3-D Secure flow by replaying the
 * callback the session reply carries.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using WelreRix.Persistance;
using Xunit;

namespace WelreRix.Tests
{
    /// <summary>
    /// Payments from the app through the stand-ins of the card gateway, CEFT, billers, Thyaga and
    /// EChannelling, and their back-office side.
    /// </summary>
    [Collection("app")]
    public class PaymentTests
    {
        /// <summary>
        /// Shared collection fixture: one running app and database for every test, so rows from
        /// other tests are always present.
        /// </summary>
        private readonly AppFactory _app;

        public PaymentTests(AppFactory app)
        {
            _app = app;
        }

        /// <summary>
        /// Builds a CEFT transfer body; the USD 100 amount matches the approximates call, and the
        /// "ACC-1" account is the one that comes back FAILED.
        /// </summary>
        private static object Transfer(string card, string type, string account = "1002003004") => new
        {
            TranType = type, AccountNumber = account, AccountType = "LKR", BeneficiaryName = "Kamal Perera", Nickname = "Kamal", CurrencyCode = "USD",
            Amount = 100, CardID = card, CardBrand = "VISA", BankCode = "7010", ProviderBankCode = "7481", Cvv = "123"
        };

        /// <summary>
        /// Each call opens its own DI scope and context, and SaveChanges persists whatever the
        /// lambda changed, such as the back-dating or the KYC approval. Read-only lambdas save
        /// nothing. The scope is disposed on return, so the lambda must materialise its result with
        /// Max, Single, Find or ToList rather than return a query.
        /// </summary>
        private T Db<T>(Func<ApplicationDBContext, T> query)
        {
            using var scope = _app.Services.CreateScope();
            var db = _app.Get<ApplicationDBContext>(scope);
            var result = query(db);
            db.SaveChanges();
            return result;
        }

        /// <summary>
        /// Does what the card gateway does after 3-D Secure: posts its result to the callback.
        /// </summary>
        private async Task<Api.Reply> ThreeDS(MobileApp user, string service, Api.Reply session)
        {
            // Asserting first means a failed session start reports its reply body instead of
            // failing on a missing "data" token.
            Assert.True(session.Status == 200, session.Data.ToString());
            var page = session.Data["data"];
            // tranId goes into the path as a long, and callback_payload is posted raw as the body,
            // not re-serialised as JSON.
            return await user.Api.Post($"/api/mobile/{service}/callback-3ds/{(long)page["tranId"]}", raw: (string)page["callback_payload"]);
        }

        [Fact]
        public async Task Ceft_transfers_from_the_app()
        {
            var user = await new MobileApp(_app).Registered();
            string card = await user.AddCard();
            var approximates = await user.Post("/api/mobile/ceft/approximates", new { cardID = card, amount = 100, currencyCode = "USD", accountType = "LKR", tranType = "INSTANT", cardBrand = "VISA", providerBankCode = "7481" });
            // (100 - 3% card rate - 0.50 bank charge - 1 convenience fee) at the USD rate 360.23
            Assert.Equal(34401.97, (double)approximates.Data["beneficiary_received_amount_lkr"], 2);
            // The charge amount is the full 100 asked for, not the net.
            Assert.Equal(100.0, (double)approximates.Data["charge_amount"]);

            var instant = await user.Post("/api/mobile/ceft/transfer", Transfer(card, "INSTANT"));
            Assert.Equal("SUCCESS", (string)instant.Data["status"]);
            // The same transfer to "ACC-1" is answered with a FAILED status rather than an error
            // code; that row is reused below for the beneficiary change and the refund.
            var refused = await user.Post("/api/mobile/ceft/transfer", Transfer(card, "INSTANT", "ACC-1"));
            Assert.Equal("FAILED", (string)refused.Data["status"]);
            var scheduled = await user.Post("/api/mobile/ceft/transfer", Transfer(card, "SCHEDULED"));
            Assert.Equal("PENDING", (string)scheduled.Data["status"]);

            // The 3-D Secure start must return 200 before ThreeDS can read the session data.
            var callback = await ThreeDS(user, "ceft", await user.Post("/api/mobile/ceft/transfer-3ds", Transfer(card, "INSTANT")));
            Assert.True(callback.Status == 200, callback.Data.ToString());
            // The highest id for this user is the 3-D Secure transfer, because it was created
            // last.
            long id = Db(db => db.CeftTransactions.Where(t => t.user_table_id == user.Id).Max(t => t.id));
            var final = await user.Post("/api/mobile/ceft/final-status", new { TransactionId = id });
            Assert.Contains("SUCCESS", final.Data.ToString());
            // Once the first 3-D Secure transfer has completed, the same request is answered with
            // 400.
            Assert.Equal(400, (await user.Post("/api/mobile/ceft/transfer-3ds", Transfer(card, "INSTANT"))).Status);

            // Single relies on exactly one row for this user with account "ACC-1", the refused
            // transfer.
            long failedId = Db(db => db.CeftTransactions.Single(t => t.user_table_id == user.Id && t.account_number == "ACC-1").id);
            Assert.Equal(200, (await user.Post("/api/mobile/ceft/change-beneficiary", new { TransactionID = failedId, AccountNumber = "5556667778", AccountType = "LKR", BeneficiaryName = "Sunil", BankCode = "7135" })).Status);
            Assert.Equal(200, (await user.Post("/api/mobile/ceft/request-refund", new { TransactionID = failedId })).Status);

            var history = await user.Post("/api/mobile/history/ceft", new { range = 1, date = DateTime.Today });
            // Four rows: instant, refused, scheduled and 3-D Secure; the count holds only if the
            // 400 reply created no row and the beneficiary change added none.
            Assert.Equal(4, history.Data["history"].Count());
        }
    
        [Fact]
        public async Task Back_office_ceft_and_the_daily_timer()
        {
            var user = await new MobileApp(_app).Registered();
            string card = await user.AddCard();
            // Three scheduled transfers, each stored as PENDING.
            for (int i = 0; i < 3; i++)
                Assert.Equal(200, (await user.Post("/api/mobile/ceft/transfer", Transfer(card, "SCHEDULED"))).Status);
            // Moves the creation and initiation times of all three rows back one day and returns
            // their ids in creation order, so ids[0], ids[1] and ids[2] match the three transfers.
            var ids = Db(db =>
            {
                var transfers = db.CeftTransactions.Where(t => t.user_table_id == user.Id).OrderBy(t => t.id).ToList();
                transfers.ForEach(t => { t.created_at = t.created_at.AddDays(-1); t.initiated_time = t.initiated_time.AddDays(-1); });
                return transfers.Select(t => t.id).ToArray();
            });
            string admin = await _app.Api.SignIn();
            Assert.Equal(200, (await _app.Api.Post("/api/backend/reports/ceft-settlement/generate", null, admin)).Status);
            // The listing range runs from two days ago to tomorrow, so it covers the back-dated
            // rows; each trace must appear in the reply.
            var listed = await _app.Api.Post("/api/backend/ceft/transactions", new { from_date = DateTime.Today.AddDays(-2), to_date = DateTime.Today.AddDays(1), user_uid = user.Nic }, admin);
            foreach (long id in ids)
                Assert.Contains(Db(db => db.CeftTransactions.Find(id).trace), listed.Data.ToString());

            // ids[0] is held and then refunded. A second refund of the same transfer must not
            // return 200.
            Assert.Equal(200, (await _app.Api.Post("/api/backend/ceft/hold", new { id = ids[0], description = "Check the sender" }, admin)).Status);
            var refund = await _app.Api.Post("/api/backend/ceft/refund", new { TransactionID = ids[0] }, admin);
            Assert.True(refund.Status == 200, refund.Data.ToString());
            Assert.NotEqual(200, (await _app.Api.Post("/api/backend/ceft/refund", new { TransactionID = ids[0] }, admin)).Status);

            // ids[1] is sent by its trace through the manual route.
            string trace = Db(db => db.CeftTransactions.Find(ids[1]).trace);
            Assert.Equal(200, (await _app.Api.Post("/api/backend/ceft/manual-fund-transfer", new { trace }, admin)).Status);

            using (var scope = _app.Services.CreateScope())
            {
                // Calls the private timer task by reflection with a null state argument, the way a
                // timer callback would be invoked.
                var timer = _app.Get<EvvoLor.Helpers.Timers.ICEFTFundTransferTimer>(scope);
                timer.GetType().GetMethod("ScheduledCEFTTimedTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(timer, new object[] { null });
                // Polls at most 100 times, 100 ms apart (about 10 seconds), until ids[2] reads
                // SUCCESS; if it never does, the loop ends and the next assertion fails.
                for (int i = 0; i < 100 && Db(db => db.CeftTransactions.Find(ids[2]).ceft_payment_status) != "SUCCESS"; i++)
                    await Task.Delay(100);
            }
            // Expected: the held and refunded ids[0] stays PENDING, ids[1] succeeds through the
            // manual route, and ids[2] succeeds through the timer run.
            Assert.Equal(new[] { "PENDING", "SUCCESS", "SUCCESS" }, Db(db => ids.Select(id => db.CeftTransactions.Find(id).ceft_payment_status).ToArray()));

            // Started as InitializeTimers starts it, from a scope disposed at once: the wait for 14:00 goes on.
            EvvoLor.Helpers.Timers.ICEFTFundTransferTimer started;
            // StartAsync gets a default token, and the scope is disposed as soon as the await
            // finishes.
            using (var scope = _app.Services.CreateScope())
                await (started = _app.Get<EvvoLor.Helpers.Timers.ICEFTFundTransferTimer>(scope)).StartAsync(default);
            // Reads the private _firstDelay source by reflection; it must not be cancelled after
            // the scope is disposed.
            var firstDelay = (System.Threading.CancellationTokenSource)started.GetType().GetField("_firstDelay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(started);
            Assert.False(firstDelay.IsCancellationRequested);
        }

        [Fact]
        public async Task Bill_payments_and_saved_billers()
        {
            var user = await new MobileApp(_app).Registered();
            string card = await user.AddCard();
            var categories = await user.Post("/api/mobile/billers/categories");
            // The category list must include the electricity logo path.
            Assert.Contains(categories.Data["categories"], c => (string)c["logo"] == "/Images/Bill/Categories/Electricity.png");
            var billers = await user.Post("/api/mobile/billers/billers", new { categoryId = "Electricity" });
            // Single requires exactly one biller in the category; its minimum length of 10
            // explains why "1234567890" validates and "12" does not.
            Assert.Equal(10, (int)billers.Data["billers"].Single()["validations"]["minLength"]);
            Assert.True((bool)(await user.Post("/api/mobile/billers/validate-account", new { biller_code = "ELEC01", account_number = "1234567890" })).Data["validate"]);
            Assert.False((bool)(await user.Post("/api/mobile/billers/validate-account", new { biller_code = "ELEC01", account_number = "12" })).Data["validate"]);
            var approximates = await user.Post("/api/mobile/billers/approximates", new { cardID = card, amount = 5000, currencyCode = "LKR", billerCode = "ELEC01", cardBrand = "VISA", providerBankCode = "7481" });
            Assert.True(approximates.Status == 200, approximates.Data.ToString());
            var usd = await user.Post("/api/mobile/billers/approximates", new { cardID = card, amount = 100, currencyCode = "USD", billerCode = "ELEC01", cardBrand = "VISA", providerBankCode = "7481" });
            // (100 - 3% card rate - 0.50 bank charge) less the 0.75% refund commission, at the USD settlement rate 361.23
            Assert.Equal(34597.25, (double)usd.Data["beneficiary_recieved_amount_lkr"], 2);

            // Bill body in LKR; only the account number changes between calls.
            object Bill(string account) => new { BillerCode = "ELEC01", BillerName = "City Electricity", AccountNumber = account, Nickname = "Home", CurrencyCode = "LKR", Amount = 5000, CardID = card, CardBrand = "VISA", ProviderBankCode = "7481", Cvv = "123" };
            var paid = await user.Post("/api/mobile/billers/pay", Bill("1234567890"));
            Assert.True(paid.Status == 200, paid.Data.ToString());
            // Paying the same account again is answered with 400.
            Assert.Equal(400, (await user.Post("/api/mobile/billers/pay", Bill("1234567890"))).Status);
            // Marks this user's single KYC row approved and saves it before the next payment.
            Db(db => db.Kycs.Single(k => k.user_table_id == user.Id).status = KycStatus.APPROVED);
            // The two-digit account fails the biller's validation. Its row is still stored, and
            // the card charge is recorded as voided.
            Assert.NotEqual(200, (await user.Post("/api/mobile/billers/pay", Bill("12"))).Status);
            Assert.Equal("SUCCESS", Db(db => db.BillTransactions.Single(t => t.account_number == "12").ipg_void_status));
            Assert.Contains("spent", (await user.Post("/api/mobile/billers/wallet-balance")).Data.ToString());

            // The session reply is kept so its callback can be replayed at 153, and the replay
            // must not succeed.
            var session = await user.Post("/api/mobile/billers/pay-3ds", Bill("1234567891"));
            var callback = await ThreeDS(user, "billers", session);
            Assert.True(callback.Status == 200, callback.Data.ToString());
            Assert.NotEqual(200, (await ThreeDS(user, "billers", session)).Status);
            long id = Db(db => db.BillTransactions.Single(t => t.account_number == "1234567891").id);
            Assert.Contains("SUCCESS", (await user.Post("/api/mobile/billers/final-status", new { TransactionId = id })).Data.ToString());

            var biller = new { account_number = "1234567890", biller_code = "ELEC01", biller_name = "City Electricity", nickname = "Home", validations = new { minLength = 10, maxLength = 10, isNum = 1, isMobile = 0 } };
            Assert.Equal(200, (await user.Post("/api/mobile/billers/save", biller)).Status);
            // Saving the same biller twice gives 422.
            Assert.Equal(422, (await user.Post("/api/mobile/billers/save", biller)).Status);
            // SelectToken throws when more than one token matches "$..id", so this relies on the
            // user having exactly one saved biller.
            long saved = (long)(await user.Post("/api/mobile/billers/saved")).Data.SelectToken("$..id");
            Assert.Equal(200, (await user.Post("/api/mobile/billers/update", new { Id = saved, account_number = "2234567890", nickname = "Office" })).Status);
            Assert.Contains("Office", (await user.Post("/api/mobile/billers/saved")).Data.ToString());
            Assert.Equal(200, (await user.Post("/api/mobile/billers/delete", new { Id = saved })).Status);

            var report = await _app.Api.Post("/api/backend/billers/transactions", new { from_date = DateTime.Today, to_date = DateTime.Today.AddDays(1), user_uid = user.Nic }, await _app.Api.SignIn());
            Assert.Contains("1234567891", report.Data.ToString());
            // The voided payment's report row must carry the same void transaction id as the
            // database and a refund commission.
            var voided = report.Data["data_list"].Single(r => (string)r["account_number"] == "12");
            Assert.Equal(Db(db => db.BillTransactions.Single(t => t.account_number == "12").ipg_void_tran_id), (string)voided["ipg_void_tran_id"]);
            Assert.NotNull((string)voided["refund_commission"]);
        }

        [Fact]
        public async Task Gift_vouchers()
        {
            var user = await new MobileApp(_app).Registered();
            string card = await user.AddCard();
            var products = await user.Post("/api/mobile/thyaga/products");
            // The first product's image must be the book-shop image path.
            Assert.Equal("/Images/Thyaga/book-shop.png", (string)products.Data["products"][0]["image"]);
            // The amount is given in LKR while the card is charged in USD.
            var approximates = await user.Post("/api/mobile/thyaga/approximates", new { cardID = card, amount_lkr = 5000, currencyCode = "USD", cardBrand = "VISA", providerBankCode = "7481" });
            Assert.True(approximates.Status == 200, approximates.Data.ToString());

            // Order body; only the product id changes, and id 99 is not accepted.
            object Order(int productId) => new
            {
                amount = 5000, message = "Happy birthday", mobileNumber = "0771234567", email = "friend@mail.local", productId, receiverName = "Nimali", sendAt = DateTime.Now,
                sendLater = false, senderName = "Nimal", themeId = 11, viaEmail = true, viaSms = false, cardId = card, cardBrand = "VISA", currencyCode = "USD", providerBankCode = "7481", Cvv = "123"
            };
            var placed = await user.Post("/api/mobile/thyaga/place-order", Order(1));
            Assert.True(placed.Status == 200, placed.Data.ToString());
            Assert.NotEqual(200, (await user.Post("/api/mobile/thyaga/place-order", Order(99))).Status);

            // Product 2 goes through the 3-D Secure route; the highest id for this user is then
            // that order.
            var callback = await ThreeDS(user, "thyaga", await user.Post("/api/mobile/thyaga/place-order-3ds", Order(2)));
            Assert.True(callback.Status == 200, callback.Data.ToString());
            long id = Db(db => db.ThyagaTransactions.Where(t => t.user_table_id == user.Id).Max(t => t.id));
            Assert.Contains("SUCCESS", (await user.Post("/api/mobile/thyaga/final-status", new { TransactionId = id })).Data.ToString());

            var report = await _app.Api.Post("/api/backend/thyaga/transactions", new { from_date = DateTime.Today, to_date = DateTime.Today.AddDays(1), user_uid = user.Nic }, await _app.Api.SignIn());
            // The back-office report must contain the order's trace.
            Assert.Contains(Db(db => db.ThyagaTransactions.Find(id).trace), report.Data.ToString());
        }

        [Fact]
        public async Task Doctor_appointments_and_patients()
        {
            var user = await new MobileApp(_app).Registered();
            string card = await user.AddCard();
            Assert.Contains("Central Hospital", (await user.Post("/api/mobile/echannelling/initial-data")).Data.ToString());
            var doctors = await user.Post("/api/mobile/echannelling/doctors", new { HospitalID = "H001", SpecializationID = "S01" });
            Assert.Equal("D1001", (string)doctors.Data["doctors"].Single()["docNo"]);
            var sessions = await user.Post("/api/mobile/echannelling/sessions", new { HospitalID = "H001", DoctorNo = "D1001", SpecializationID = "S01" });
            var session = sessions.Data["sessions"][0];
            Assert.Equal("Dr. A. Perera", (string)session["docName"]);
            // 3250 is the hospital charge 750 plus the doctor charge 2500 sent in each booking;
            // the channelling charge of 150 is not part of it.
            Assert.Equal(3250.0, (double)session["amount"]);

            var date = DateTime.Today.AddDays(1);
            // Each call reserves the next number and returns a fresh reference, so every booking
            // below gets its own reservation.
            async Task<string> Reserve() => (string)(await user.Post("/api/mobile/echannelling/next-number", new { HospitalID = "H001", DoctorNo = "D1001", Date = date, Time = "17:00" })).Data["reference"];
            var appointment = await user.Post("/api/mobile/echannelling/appointment-data", new
            {
                PhoneNumber = "0771234567", Title = "Mr", PatientName = "Nimal", PatientUID = user.Nic, HospitalID = "H001", DoctorID = "D1001", TheDay = "Monday",
                TheDate = date.ToString("dd-MM-yyyy"), StartTime = "17:00", cardID = card, CardBrand = "VISA", ProviderBankCode = "7481", CurrencyCode = "USD"
            });
            Assert.Equal(2500.0, (double)appointment.Data["data"]["doctorCharge"]);

            object Booking(string reference) => new
            {
                Reference = reference, PhoneNumber = "0771234567", Title = "Mr", PatientName = "Nimal", PatientUID = user.Nic, PatientNo = 1, HospitalID = "H001", HospitalName = "Central Hospital",
                DoctorID = "D1001", DoctorName = "Dr. A. Perera", TheDay = "Monday", TheDate = date.ToString("dd-MM-yyyy"), ArriveTime = "17:00",
                HospitalCharge = 750, DoctorCharge = 2500, EchCharge = 150, CardId = card, CardBrand = "VISA", CurrencyCode = "USD", ProviderBankCode = "7481", Cvv = "123"
            };
            var booked = await user.Post("/api/mobile/echannelling/book", Booking(await Reserve()));
            Assert.True(booked.Status == 200, booked.Data.ToString());
            // A reference that was never reserved is refused.
            Assert.NotEqual(200, (await user.Post("/api/mobile/echannelling/book", Booking("ECR-unknown"))).Status);
            // ToList loads this user's rows in id order so Last gives the refused booking, whose
            // card charge must show as voided.
            Assert.Equal("SUCCESS", Db(db => db.EchannellingTransactions.Where(t => t.user_table_id == user.Id).OrderBy(t => t.id).ToList().Last().ipg_void_status));

            var callback = await ThreeDS(user, "echannelling", await user.Post("/api/mobile/echannelling/book-3ds", Booking(await Reserve())));
            Assert.True(callback.Status == 200, callback.Data.ToString());
            // The highest id for this user is now the 3-D Secure booking.
            long id = Db(db => db.EchannellingTransactions.Where(t => t.user_table_id == user.Id).Max(t => t.id));
            Assert.Contains("SUCCESS", (await user.Post("/api/mobile/echannelling/final-status", new { TransactionId = id })).Data.ToString());

            Assert.Equal(200, (await user.Post("/api/mobile/echannelling/patients/save", new { title = "Mrs", name = "Kamala", mobile_number = "0777654321", uid = "905678123V" })).Status);
            // As with saved billers, SelectToken needs exactly one patient for this user.
            long patient = (long)(await user.Post("/api/mobile/echannelling/patients")).Data.SelectToken("$..id");
            Assert.Equal(200, (await user.Post("/api/mobile/echannelling/patients/edit", new { id = patient, name = "Kamala Perera" })).Status);
            Assert.Contains("Kamala Perera", (await user.Post("/api/mobile/echannelling/patients")).Data.ToString());
            Assert.Equal(200, (await user.Post("/api/mobile/echannelling/patients/delete", new { patientId = patient })).Status);

            var report = await _app.Api.Post("/api/backend/echannelling/transactions", new { from_date = DateTime.Today, to_date = DateTime.Today.AddDays(1), user_uid = user.Nic }, await _app.Api.SignIn());
            Assert.Contains(Db(db => db.EchannellingTransactions.Find(id).trace), report.Data.ToString());
            // Matches the three appointment rows: the booking, the refused booking and the 3-D
            // Secure booking.
            Assert.Equal(3, (await user.Post("/api/mobile/history/other", new { range = 1, date = DateTime.Today })).Data["history"].Count());
        }

        [Fact]
        public async Task Card_payment_notification_goes_to_the_notification_api()
        {
            var user = await new MobileApp(_app).Registered();
            // The reply echoes the channel id that was sent.
            var sent = await user.Post("/api/mobile/payment-notifications/card-payment", new { ChannelID = "channel-7", TranID = 42 });
            Assert.Equal("channel-7", (string)sent.Data["channelID"]);
            // Received holds the requests the notification server took in; one must be a 3-D
            // Secure notification carrying TranID 42.
            Assert.Contains(NotificationApi.NotificationApiServer.Received, r => r.Path == "/3ds-notification" && (long)r.Body["TranID"] == 42);
        }
}
}
