using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace WelreRix.Tests
{
    [Collection("app")]
    public class MobileTests
    {
        private readonly AppFactory _app;

        public MobileTests(AppFactory app)
        {
            _app = app;
        }

        [Fact]
        public async Task Sign_in_validate_pin_and_refresh()
        {
            var user = await new MobileApp(_app).Registered();
            Assert.Equal(422, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = "9999" })).Status);
            Assert.Equal(200, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Nic, Password = user.Pin })).Status);
            var signedIn = await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = user.Pin });
            user.Token = (string)signedIn.Data["token"];
            Assert.Equal(200, (await user.Post("/api/mobile/auth/validate-pin", new { password = user.Pin })).Status);
            Assert.Equal(422, (await user.Post("/api/mobile/auth/validate-pin", new { password = "0000" })).Status);
            var refreshed = await user.Post("/api/mobile/auth/refresh");
            Assert.Equal(200, refreshed.Status);
            Assert.Equal(401, (await user.Api.Post("/api/mobile/auth/validate-pin", new { password = user.Pin })).Status);
            Assert.Equal(401, (await user.Api.Post("/api/backend/users/list", null, user.Token)).Status);
        }

        [Fact]
        public async Task Otp_is_sent_in_both_forms_and_checked()
        {
            var user = await new MobileApp(_app).Registered();
            var sent = await user.Api.Post("/api/mobile/general/send-otp2", new { type = "PIN", uid = user.Nic, _token = await user.OtpToken() });
            Assert.Equal(200, sent.Status);
            string timestamp = (string)sent.Data["timestamp"];
            var again = await user.Api.Post("/api/mobile/general/send-otp2", new { type = "PIN", uid = user.Nic, _token = await user.OtpToken() });
            Assert.Equal(422, again.Status);

            string otp = user.OtpOf(timestamp);
            string wrong = otp == "000000" ? "111111" : "000000";
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp = wrong, timestamp })).Status);
            Assert.Equal(200, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp, timestamp })).Status);
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp, timestamp })).Status);
            Assert.NotEqual(0x9000, (await user.Api.Post("/api/mobile/general/send-otp1", new { type = "X", email = "a@b.c", contact_no = "1", _token = "bm90IGEgdG9rZW4=" })).Code);
        }
    }
}
