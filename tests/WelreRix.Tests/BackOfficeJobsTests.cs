/*
 * Drives back-office endpoints end to end against the one AppFactory that the "app" collection
 * shares, so every test sees the database and notification server left by the others; most checks
 * pick out rows by the test's own codes or titles, and counts are checked as at least rather than
 * exact. A test signs in as superadmin, posts a change, then calls Approve, which asks
 * AppFactory.PendingChange for the newest pending request of that module and approves it at the
 * area's approval endpoint. Results are then read back through back-office lists, mobile
 * endpoints, the database context or the notification server's Received queue.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelreRix.Tests
{
    /// <summary>
    /// One test a back-office job: each change goes out for approval and, once approved, reaches
    /// the app.
    /// </summary>
    [Collection("app")]
    public class BackOfficeJobsTests
    {
        /// <summary>
        /// Sent wherever a logo or image is required; News_reaches_the_app expects plain text in
        /// its place to be refused.
        /// </summary>
        private const string Image = "iVBORw0KGgo=";
        private readonly AppFactory _app;
        private readonly Api _api;

        /// <summary>
        /// xUnit passes in the one AppFactory of the "app" collection, built once and shared by
        /// every class of that collection.
        /// </summary>
        public BackOfficeJobsTests(AppFactory app)
        {
            _app = app;
            _api = app.Api;
        }

        /// <summary>
        /// Each call signs in again and returns a new bearer token; the activity-log check relies
        /// on such a sign-in leaving a LOGIN entry.
        /// </summary>
        private async Task<string> Admin() => await _api.SignIn();

        /// <summary>
        /// Must run after the change is posted: PendingChange takes the highest pending id of the
        /// module, so when two requests of a module wait, the later one is approved.
        /// </summary>
        private async Task Approve(string token, string module, string area)
        {
            var reply = await _api.Post($"/api/backend/{area}/approval", new { actionTaken = "approve", changeRequestId = _app.PendingChange(module) }, token);
            // The reply data is the failure message, so a refused approval shows the server's
            // answer.
            Assert.True(reply.Status == 200, reply.Data.ToString());
        }

        [Fact]
        public async Task Branches()
        {
            string admin = await Admin();
            Assert.Equal(200, (await _api.Post("/api/backend/branches/create", new { branch_code = "B77", branch_name = "Galle", address = "Galle", disabled = 0 }, admin)).Status);
            // The same B77 branch is accepted a second time, leaving two pending BRANCH requests.
            Assert.Equal(200, (await _api.Post("/api/backend/branches/create", new { branch_code = "B77", branch_name = "Galle", address = "Galle", disabled = 0 }, admin)).Status);
            // A BRANCH request approved through the roles endpoint must be refused.
            Assert.NotEqual(200, (await _api.Post("/api/backend/roles/approval", new { actionTaken = "approve", changeRequestId = _app.PendingChange("BRANCH") }, admin)).Status);
            await Approve(admin, "BRANCH", "branches");
            // With one B77 request approved, PendingChange now picks the other, and approving it
            // is expected to be refused.
            Assert.NotEqual(200, (await _api.Post("/api/backend/branches/approval", new { actionTaken = "approve", changeRequestId = _app.PendingChange("BRANCH") }, admin)).Status);
            // Single requires exactly one B77 record, so the second create must not have produced
            // a second branch.
            var branch = (await _api.Post("/api/backend/branches/list", null, admin)).Data["records"].Single(b => (string)b["branch_code"] == "B77");
            long id = (long)branch["id"];
            Assert.Equal("B77", (string)(await _api.Post("/api/backend/branches/get-for-edit", new { Id = id }, admin)).Data["branch"]["branch_code"]);
            Assert.Equal(200, (await _api.Post("/api/backend/branches/edit", new { id, branch_code = "B77", branch_name = "Galle Fort", address = "Galle", disabled = 0 }, admin)).Status);
            // The edit has the highest pending id, so Approve picks it even if the older B77
            // request still waits.
            await Approve(admin, "BRANCH", "branches");
            Assert.Contains((await _api.Post("/api/backend/branches/list", null, admin)).Data["records"], b => (string)b["branch_name"] == "Galle Fort");
        }

        [Fact]
        public async Task Banks_reach_the_app()
        {
            string admin = await Admin();
            Assert.Equal(200, (await _api.Post("/api/backend/banks/create", new { bank_code = "7287", bank_name = "Seylan Bank", logo = Image, disabled = 0 }, admin)).Status);
            // Unlike branches, a second create with the same bank code is refused with 422 while
            // the first is only pending.
            Assert.Equal(422, (await _api.Post("/api/backend/banks/create", new { bank_code = "7287", bank_name = "Again", logo = Image, disabled = 0 }, admin)).Status);
            await Approve(admin, "BANK", "banks");
            long bankId = (long)(await _api.Post("/api/backend/banks/list", null, admin)).Data["banks"].Single(b => (string)b["bank_code"] == "7287")["id"];
            // The edit sends no logo; the final check expects the logo from the create to outlive
            // it.
            Assert.Equal(200, (await _api.Post("/api/backend/banks/edit", new { id = bankId, bank_code = "7287", bank_name = "Seylan", disabled = 0 }, admin)).Status);
            await Approve(admin, "BANK", "banks");
            var bank = (await _api.Post("/api/mobile/reference/banks")).Data["banks"].Single(b => (string)b["bank_code"] == "7287");
            string webRoot = _app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().WebRootPath;
            // A leading '/' is trimmed because Path.Combine returns a rooted second part alone,
            // which would drop webRoot.
            Assert.True(File.Exists(Path.Combine(webRoot, ((string)bank["logo"]).TrimStart('/'))));
        }

        [Fact]
        public async Task Card_gateway_providers_and_currencies()
        {
            string admin = await Admin();
            // Enabling a provider is a change request too and takes effect only after IPG_PROVIDER
            // approval.
            Assert.Equal(200, (await _api.Post("/api/backend/ipg-providers/enable-disable", new { Id = 1, Disable = false }, admin)).Status);
            await Approve(admin, "IPG_PROVIDER", "ipg-providers");
            var rates = new { provider_bank_code = "7481", currency_code = "LKR", transaction_rate = 1.01, settlement_rate = 1.0, bank_charge = 0, convenience_fee = 0, disabled = 0 };
            // Only LKR rates are saved for provider 7481.
            Assert.Equal(200, (await _api.Post("/api/backend/ipg-currencies/save", new { provider_bank_code = "7481", currencies = new[] { rates } }, admin)).Status);
            await Approve(admin, "IPG_CURRENCY", "ipg-currencies");
            // USD is still listed for 7481 though it was not in the saved set.
            Assert.Contains((await _api.Post("/api/backend/ipg-currencies/list", new { provider_bank_code = "7481" }, admin)).Data["currencies"], c => (string)c["currency_code"] == "USD");
            using (var scope = _app.Services.CreateScope())
                Assert.Equal((1.01, 0), _app.Get<WelreRix.Persistance.ApplicationDBContext>(scope).IPGCurrencies.Where(c => c.currency_code == "LKR").Select(c => ValueTuple.Create(c.transaction_rate, c.deleted)).Single());
            var providers = await _api.Post("/api/mobile/ipg-providers/all", new { CurrencyCode = "USD", Amount = 100 });
            // Single requires exactly one provider offering USD for an amount of 100.
            Assert.Equal("7481", (string)providers.Data["providerList"].Single()["provider_bank_code"]);
            Assert.Contains("USD", (await _api.Post("/api/mobile/ipg-providers/currencies")).Data.ToString());
        }

        [Fact]
        public async Task Adverts_reach_the_app_of_their_country()
        {
            string admin = await Admin();
            Assert.Contains("Sri Lanka", (await _api.Post("/api/backend/advertisements/initial-data", null, admin)).Data.ToString());
            // Valid from yesterday to 30 days ahead, so today falls inside; shown only for country
            // QA.
            var advert = new { title = "Send home", countries = new[] { "QA" }, valid_from = DateTime.Today.AddDays(-1), valid_to = DateTime.Today.AddDays(30), images = new[] { new { image = Image, link = "https://example.com" } }, disabled = 0 };
            Assert.Equal(200, (await _api.Post("/api/backend/advertisements/save", advert, admin)).Status);
            await Approve(admin, "ADVERTISEMENT", "advertisements");
            var shown = await _api.Post("/api/mobile/advertisements/by-country", new { country = "QA", date = DateTime.Today });
            // Single expects exactly one image for QA today, the one with this link.
            Assert.Equal("https://example.com", (string)shown.Data["images"].Single()["link"]);
            // US is not among the advert's countries, so no image is shown there.
            Assert.Empty((await _api.Post("/api/mobile/advertisements/by-country", new { country = "US", date = DateTime.Today })).Data["images"]);
        }

        [Fact]
        public async Task Notifications_go_out_and_reach_the_app()
        {
            // The user registered here reads and marks the notification at the end.
            var user = await new MobileApp(_app).Registered();
            string admin = await Admin();
            Assert.Equal(200, (await _api.Post("/api/backend/notifications/save", new { title = "Rates up", message = "Better rates today", disabled = 0 }, admin)).Status);
            await Approve(admin, "NOTIFICATION", "notifications");
            // Approval is expected to have posted the notification to the notification server by
            // the time it returns; Received keeps every post of the run, and its JSON keys are
            // matched with case, so Title is written as sent.
            Assert.Contains(NotificationApi.NotificationApiServer.Received, r => r.Path == "/sendMessage" && (string)r.Body["Title"] == "Rates up");

            var mine = await user.Post("/api/mobile/notifications/by-country", new { range = 1, date = DateTime.Today });
            // First rather than Single, since more than one notification titled this way may be
            // listed.
            var notification = mine.Data["notificationData"].First(n => (string)n["title"] == "Rates up");
            Assert.Equal(200, (await user.Post("/api/mobile/notifications/mark-read", new { notificationId = (long)notification["notificationId"] })).Status);
        }

        [Fact]
        public async Task News_reaches_the_app()
        {
            string admin = await Admin();
            var news = new { title = "New branch", content = "Open now", image = Image, valid_from = DateTime.Today.AddDays(-1), valid_to = DateTime.Today.AddDays(5), disabled = 0 };
            Assert.Equal(200, (await _api.Post("/api/backend/news/save", news, admin)).Status);
            await Approve(admin, "NEWS", "news");
            // The mobile news list takes no token and shows the approved item within its validity
            // dates.
            Assert.Contains((await _api.Post("/api/mobile/news/list", new { range = 1, date = DateTime.Today })).Data["data"], n => (string)n["title"] == "New branch");
            long id = (long)(await _api.Post("/api/backend/news/list", null, admin)).Data["news"].Single(n => (string)n["title"] == "New branch")["id"];
            // An image that is not valid makes the edit refused; neither edit here is approved.
            Assert.NotEqual(200, (await _api.Post("/api/backend/news/edit", new { id, news.title, news.content, image = "not an image", news.valid_from, news.valid_to, news.disabled }, admin)).Status);
            Assert.Equal(200, (await _api.Post("/api/backend/news/edit", new { id, news.title, news.content, news.image, news.valid_from, news.valid_to, news.disabled }, admin)).Status);
        }

        [Fact]
        public async Task App_versions_force_an_update()
        {
            string admin = await Admin();
            Assert.Equal(200, (await _api.Post("/api/backend/app-versions/create", new { AppVersion = "2.0.0+9", Platforms = new[] { "IOS" }, ForceUpdate = 1 }, admin)).Status);
            await Approve(admin, "APPVERSION", "app-versions");
            // 1.0.1+1 is older than the approved 2.0.0+9, which has ForceUpdate 1, so the update
            // is forced and 2.0.0+9 is reported as latest.
            var check = await _api.Post("/api/mobile/app-version/check", new { platform = "IOS", version = "1.0.1+1" });
            Assert.True((bool)check.Data["force_update"]);
            Assert.Equal("2.0.0+9", (string)check.Data["latestAppVersion"]);
            Assert.Equal(200, (await _api.Post("/api/backend/app-versions/create", new { AppVersion = "2.1.0+10", Platforms = new[] { "IOS" }, ForceUpdate = 0 }, admin)).Status);
            await Approve(admin, "APPVERSION", "app-versions");
            // A client already at 2.1.0+10 is not forced, even though the older 2.0.0+9 forces.
            Assert.False((bool)(await _api.Post("/api/mobile/app-version/check", new { platform = "IOS", version = "2.1.0+10" })).Data["force_update"]);
        }

        [Fact]
        public async Task App_users_are_disabled_and_held()
        {
            var user = await new MobileApp(_app).Registered();
            string admin = await Admin();
            // The list is filtered by uid, which this test matches to the user's Nic.
            Assert.Contains((await _api.Post("/api/backend/app-users/list", new { fetchCount = 100, uid = user.Nic }, admin)).Data["records"], r => (string)r["uid"] == user.Nic);
            Assert.Equal(200, (await _api.Post("/api/backend/app-users/hold", new { Id = user.Id, Hold = true, description = "check" }, admin)).Status);
            await Approve(admin, "APPUSER", "app-users");
            // $..uid finds uid at any depth of data, so the check does not depend on how held
            // users are grouped.
            Assert.Contains((await _api.Post("/api/backend/app-users/held-users", new { fetchCount = 100, uid = user.Nic }, admin)).Data.SelectTokens("$..uid"), t => (string)t == user.Nic);
            Assert.Equal(200, (await _api.Post("/api/backend/app-users/enable-disable", new { Id = user.Id, Disable = true }, admin)).Status);
            // The disable request is rejected rather than approved, so Approve, which always
            // approves, is not used here.
            Assert.Equal(200, (await _api.Post("/api/backend/app-users/approval", new { actionTaken = "reject", changeRequestId = _app.PendingChange("APPUSER") }, admin)).Status);
            // Sign-in still succeeds after the rejection, and also though the hold above was
            // approved.
            Assert.Equal(200, (await _api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = user.Pin })).Status);
            Assert.Equal(200, (await _api.Post("/api/backend/app-users/enable-disable", new { Id = user.Id, Disable = true }, admin)).Status);
            await Approve(admin, "APPUSER", "app-users");
            var refused = await _api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = user.Pin });
            // Once disabling is approved, sign-in is refused with this code in the body's code
            // field.
            Assert.Equal(0x9002, refused.Code);
        }

        [Fact]
        public async Task Kyc_is_reviewed_and_its_status_reaches_the_app()
        {
            var user = await new MobileApp(_app).Registered();
            string admin = await Admin();
            // Resubmitting empty KYC data is refused with 422.
            Assert.Equal(422, (await user.Post("/api/mobile/kyc/resubmit", new { KycData = new { } })).Status);
            var kyc = (await _api.Post("/api/backend/kyc/list", new { UID = user.Nic, FetchCount = 10 }, admin)).Data["kycs"].Single();
            var data = (JObject)kyc["currentData"];
            // Every field of currentData whose value is an object gets approved set to true; other
            // values are sent back unchanged.
            foreach (var field in data.Properties().Where(p => p.Value.Type == JTokenType.Object))
                field.Value["approved"] = true;
            Assert.Equal(200, (await _api.Post("/api/backend/kyc/update-status", new { KycId = (long)kyc["kycId"], KycData = data }, admin)).Status);
            // The app's KYC status shows the review once it is stored.
            Assert.Contains("APPROVED", (await user.Post("/api/mobile/kyc/status")).Data.ToString());
            // Sending the same review again after approval is refused with 422.
            Assert.Equal(422, (await _api.Post("/api/backend/kyc/update-status", new { KycId = (long)kyc["kycId"], KycData = data }, admin)).Status);
        }

        [Fact]
        public async Task Dashboard_reports_and_the_activity_log()
        {
            // Registering a user makes mobileUsers at least 1 even when this test runs alone.
            await new MobileApp(_app).Registered();
            string admin = await Admin();
            Assert.True((int)(await _api.Post("/api/backend/dashboard/totals", null, admin)).Data["mobileUsers"] >= 1);
            var range = new { range = 7, fromDate = DateTime.Today.AddDays(-7), toDate = DateTime.Today.AddDays(1) };
            Assert.Equal(200, (await _api.Post("/api/backend/dashboard/transaction-count", range, admin)).Status);
            // Today to tomorrow, so the sign-in just made falls inside the range.
            var logs = await _api.Post("/api/backend/activity-logs/list", new { start_date = DateTime.Today, end_date = DateTime.Today.AddDays(1) }, admin);
            Assert.Contains(logs.Data["logList"], l => (string)l["type"] == "LOGIN" && (string)l["user"] == "superadmin");
            var report = await _api.Post("/api/backend/reports/activity-log", new { from = DateTime.Today, to = DateTime.Today.AddDays(1), Username = "superadmin" }, admin);
            Assert.NotEmpty(report.Data["records"]);
            // Only the status is checked, since the settlement content depends on transactions of
            // the day.
            Assert.Equal(200, (await _api.Post("/api/backend/reports/ceft-settlement", new { Date = DateTime.Today }, admin)).Status);
        }
    }
}
