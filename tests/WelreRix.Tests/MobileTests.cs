/*
 * Tests the mobile API end to end, mostly through MobileApp users that are freshly registered for
 * each test. The tests cover PIN sign-in and validation, both OTP request forms, the registration
 * checks and three ways of changing a PIN, and the saving of device keys. They also cover
 * biometric sign-in with RSA and ECDSA signatures, the device count check, reference data and the
 * test mail, card handling through the gateway callback, and beneficiaries. Results are checked by
 * HTTP status or by the reply's Code, and some values come straight from the database or
 * configuration.
 */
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
        /// <summary>
        /// Holds the shared fixture; each test builds its own MobileApp so identities don't
        /// collide.
        /// </summary>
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
            // The NIC is accepted as the username as well as the email.
            Assert.Equal(200, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Nic, Password = user.Pin })).Status);
            var signedIn = await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = user.Pin });
            // The token is replaced with the one from the latest sign-in before the authorized
            // calls that follow.
            user.Token = (string)signedIn.Data["token"];
            Assert.Equal(200, (await user.Post("/api/mobile/auth/validate-pin", new { password = user.Pin })).Status);
            Assert.Equal(422, (await user.Post("/api/mobile/auth/validate-pin", new { password = "0000" })).Status);
            // The refreshed token is not stored; the test only checks that refresh succeeds.
            var refreshed = await user.Post("/api/mobile/auth/refresh");
            Assert.Equal(200, refreshed.Status);
            // Calling through Api with no token gives 401 even with the right PIN.
            Assert.Equal(401, (await user.Api.Post("/api/mobile/auth/validate-pin", new { password = user.Pin })).Status);
            // A mobile token gets 401 on a backend route.
            Assert.Equal(401, (await user.Api.Post("/api/backend/users/list", null, user.Token)).Status);
        }

        [Fact]
        public async Task Otp_is_sent_in_both_forms_and_checked()
        {
            var user = await new MobileApp(_app).Registered();
            // send-otp2 looks the user up by uid instead of by email and contact number.
            var sent = await user.Api.Post("/api/mobile/general/send-otp2", new { type = "PIN", uid = user.Nic, _token = await user.OtpToken() });
            Assert.Equal(200, sent.Status);
            string timestamp = (string)sent.Data["timestamp"];
            var again = await user.Api.Post("/api/mobile/general/send-otp2", new { type = "PIN", uid = user.Nic, _token = await user.OtpToken() });
            // A second PIN OTP requested right after the first gets 422.
            Assert.Equal(422, again.Status);

            string otp = user.OtpOf(timestamp);
            // Picks a code that is sure to differ from the real one.
            string wrong = otp == "000000" ? "111111" : "000000";
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp = wrong, timestamp })).Status);
            Assert.Equal(200, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp, timestamp })).Status);
            // The same OTP and timestamp pass once; reusing them gets 422.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/verify-otp", new { otp, timestamp })).Status);
            // A junk token with an unknown type must not return Code 0x9000; the status is not
            // checked.
            Assert.NotEqual(0x9000, (await user.Api.Post("/api/mobile/general/send-otp1", new { type = "X", email = "a@b.c", contact_no = "1", _token = "bm90IGEgdG9rZW4=" })).Code);
        }
    
        [Fact]
        public async Task Register_checks_and_pin_changes()
        {
            var user = await new MobileApp(_app).Registered();
            var unique = await user.Api.Post("/api/mobile/users/check-unique-fields", new { uid_type = "NIC", uid = user.Nic, email = user.Email });
            // Both the NIC and the email of the registered user are reported as taken.
            Assert.True((bool)unique.Data["uidExist"] && (bool)unique.Data["emailExist"]);
            var status = await user.Api.Post("/api/mobile/users/check-status", new { uid = user.Nic, device_uuid = user.Device });
            Assert.False((bool)status.Data["disabled"]);
            // An unknown uid gets 422.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/users/check-status", new { uid = "000000000V" })).Status);

            Assert.Equal(422, (await user.Post("/api/mobile/users/pin-change2", new { old_password = "0000", new_password = "2222" })).Status);
            // The PIN becomes "2222", but user.Pin is left at "1234"; none of the later calls
            // needs the old value.
            Assert.Equal(200, (await user.Post("/api/mobile/users/pin-change2", new { old_password = user.Pin, new_password = "2222" })).Status);
            var questions = await user.Api.Post("/api/mobile/users/pin-change/initial-data", new { email = user.Email });
            Assert.Equal(1, (int)questions.Data["security_questions"][0]["id"]);
            // The wrong answer to question 1 is refused.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/users/pin-change1", new { email = user.Email, new_password = "3333", security_questions = new[] { new { question_id = 1, answer = "Tom" } } })).Status);
            // "rex" passes against the registered "Rex", so the answer check ignores case; the PIN
            // is now "3333".
            Assert.Equal(200, (await user.Api.Post("/api/mobile/users/pin-change1", new { email = user.Email, new_password = "3333", security_questions = new[] { new { question_id = 1, answer = "rex" } } })).Status);
            // An unknown email gets 422 even with the right answer.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/users/pin-change1", new { email = "nobody@mail.local", new_password = "3333", security_questions = new[] { new { question_id = 1, answer = "rex" } } })).Status);

            var sent = await user.Api.Post("/api/mobile/general/send-otp2", new { type = "FORGOT", uid = user.Nic, _token = await user.OtpToken() });
            string timestamp = (string)sent.Data["timestamp"];
            // pin-change3 takes a FORGOT OTP instead of a token or old PIN, and the sign-in after
            // it confirms "4444" is now the PIN.
            Assert.Equal(200, (await user.Api.Post("/api/mobile/users/pin-change3", new { email = user.Email, timestamp, otp = user.OtpOf(timestamp), new_password = "4444" })).Status);
            Assert.Equal(200, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Email, Password = "4444" })).Status);
        }

        [Fact]
        public async Task Devices_keys_biometric_sign_in_and_the_device_limit()
        {
            var user = await new MobileApp(_app).Registered();
            var settings = _app.Services.GetRequiredService<IConfiguration>();
            using var server = RSA.Create();
            // The server's private key comes from configuration; only its public half is used to
            // encrypt.
            server.ImportFromPem(settings["RSAPrivateKey"]);
            const string communicationKey = "0123456789abcdef0123456789abcdef";
            using var deviceKey = RSA.Create(2048);
            string publicKey = Convert.ToBase64String(deviceKey.ExportSubjectPublicKeyInfo());
            // The value is the communication key encrypted with RSA-OAEP-SHA256, then "~", then
            // the device's base64 public key AES-encrypted under that communication key.
            string value = Convert.ToBase64String(server.Encrypt(Encoding.UTF8.GetBytes(communicationKey), RSAEncryptionPadding.OaepSHA256))
                + "~" + ApplicationCore.Common.Utils.SupportUtils.EncryptStringAES(communicationKey, publicKey);
            // A value whose parts cannot be decrypted gets 422.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/save-device-keys", new { uid = user.Nic, device_uuid = user.Device, value = "bad~key" })).Status);
            Assert.Equal(200, (await user.Api.Post("/api/mobile/general/save-device-keys", new { uid = user.Nic, device_uuid = user.Device, value })).Status);

            // The device signs a fixed challenge text with SHA-256 and PKCS#1; during biometric
            // sign-in the password "-" is only filler.
            string signature = Convert.ToBase64String(deviceKey.SignData(Encoding.UTF8.GetBytes("letsfuckinsignthis"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var bio = await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Nic, Password = "-", IsBiometric = true, DeviceUuid = user.Device, Signature = signature });
            Assert.True(bio.Status == 200, bio.Data.ToString());
            // A signature made with any other RSA key is refused.
            string forged = Convert.ToBase64String(RSA.Create(2048).SignData(Encoding.UTF8.GetBytes("letsfuckinsignthis"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.Equal(422, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Nic, Password = "-", IsBiometric = true, DeviceUuid = user.Device, Signature = forged })).Status);

            using var iosKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var point = iosKey.ExportParameters(false).Q;
            // The iOS form of the key is the uncompressed P-256 point: byte 4, then X, then Y,
            // which makes 65 bytes.
            string iosPublic = Convert.ToBase64String(new byte[] { 4 }.Concat(point.X).Concat(point.Y).ToArray());
            // Keeps the RSA part of the value and replaces only the encrypted public key.
            value = value.Split('~')[0] + "~" + ApplicationCore.Common.Utils.SupportUtils.EncryptStringAES(communicationKey, iosPublic);
            await user.Api.Post("/api/mobile/general/save-device-keys", new { uid = user.Nic, device_uuid = user.Device, value });
            // The iOS signature is in DER form and is sent with IsIOS = true.
            string iosSignature = Convert.ToBase64String(iosKey.SignData(Encoding.UTF8.GetBytes("letsfuckinsignthis"), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
            Assert.Equal(200, (await user.Api.Post("/api/mobile/auth/sign-in", new { Username = user.Nic, Password = "-", IsBiometric = true, IsIOS = true, DeviceUuid = user.Device, Signature = iosSignature })).Status);

            // Saves two more devices, so the user now has three, counting the one from Registered.
            for (int i = 1; i < 3; i++)
                await user.Api.Post("/api/mobile/general/save-device", new { uid = user.Nic, device_name = "Phone", device_alias = "d" + i, device_uuid = "device-" + i + user.Device, last_location = "Dubai", last_login_at = DateTime.Now });
            var check = await user.Api.Post("/api/mobile/general/check-device", new { uid = user.Nic, device_uuid = "one-more" });
            // With three devices saved, an unknown device gets Code 0x920A.
            Assert.Equal(0x920A, check.Code);
            // A device already on the list gets Code 0x9000.
            Assert.Equal(0x9000, (await user.Api.Post("/api/mobile/general/check-device", new { uid = user.Nic, device_uuid = user.Device })).Code);
            // Saving a device for an unknown uid gets 422.
            Assert.Equal(422, (await user.Api.Post("/api/mobile/general/save-device", new { uid = "000000000V", device_name = "Phone", device_alias = "d", device_uuid = "d", last_location = "Dubai", last_login_at = DateTime.Now })).Status);
        }

        [Fact]
        public async Task Reference_data_and_the_test_mail()
        {
            var api = _app.Api;
            // The reference data is expected to hold three security questions.
            Assert.Equal(3, ((Newtonsoft.Json.Linq.JArray)(await api.Post("/api/mobile/general/security-questions", new { })).Data["questions"]).Count);
            Assert.Contains("USD", (await api.Post("/api/mobile/general/currencies")).Data.ToString());
            Assert.Contains("Sri Lanka", (await api.Post("/api/mobile/general/countries")).Data.ToString());
            // The pusher appKey in the reply is the value set in test configuration.
            Assert.Equal("dev-app-key", (string)(await api.Post("/api/mobile/general/configurations")).Data["pusher"]["appKey"]);

            string mails = Path.Combine(AppContext.BaseDirectory, "mail");
            // Counts zero when the mail folder is missing, so the first test mail can create it.
            int before = Directory.Exists(mails) ? Directory.GetFiles(mails).Length : 0;
            Assert.Equal(200, (await api.Post("/api/backend/general/test-mail", null, await api.SignIn())).Status);
            // The test mail must add exactly one file to the folder.
            Assert.Equal(before + 1, Directory.GetFiles(mails).Length);
        }

        [Fact]
        public async Task Cards_through_the_gateway()
        {
            var user = await new MobileApp(_app).Registered();
            var none = await user.Post("/api/mobile/ipg/card-list");
            // Before any card is added the walletId is an empty string.
            Assert.Equal("", (string)none.Data["walletId"]);
            var payload = await user.Post("/api/mobile/ipg/add-card-payload");
            // The callback URL ends with the user's database id, which is the same id the test
            // posts to.
            Assert.EndsWith("/api/mobile/ipg/add-card-callback/" + user.Id, (string)payload.Data["callback_url"]);
            Assert.Equal(200, (await user.Api.Post($"/api/mobile/ipg/add-card-callback/{user.Id}", raw: (string)payload.Data["callback_data"])).Status);

            var cards = await user.Post("/api/mobile/ipg/card-list");
            // The card listed is the one whose id came with the payload; this reply's walletId is
            // used later to clear the wallet.
            Assert.Equal((string)payload.Data["card_id"], (string)cards.Data["card_list"][0]["card_id"]);
            string admin = await user.Api.SignIn();
            // merchant_id is the mobile user's id, and exactly one card is listed.
            Assert.Single((await user.Api.Post("/api/backend/cards/user-card-list", new { merchant_id = user.Id }, admin)).Data["card_list"]);
            Assert.Equal(200, (await user.Post("/api/mobile/ipg/delete-card", new { CardId = (string)payload.Data["card_id"] })).Status);
            // Deleting the same card again gets 422.
            Assert.Equal(422, (await user.Post("/api/mobile/ipg/delete-card", new { CardId = (string)payload.Data["card_id"] })).Status);

            // Requests a new payload but sends no callback for it, so no card is added before the
            // wallet is cleared.
            await user.Post("/api/mobile/ipg/add-card-payload");
            string wallet = (string)cards.Data["walletId"];
            Assert.Equal(200, (await user.Api.Post("/api/backend/cards/clear-wallet", new { WalletId = wallet }, admin)).Status);
            // After clearing, the card list is empty.
            Assert.Empty((await user.Post("/api/mobile/ipg/card-list")).Data["card_list"]);
        }

        [Fact]
        public async Task Beneficiaries_and_their_duplicates()
        {
            var user = await new MobileApp(_app).Registered();
            object Beneficiary(string nickname, string account) => new { bank_code = "7010", account_number = account, account_type = "SAVINGS", nickname, beneficiary_name = "Kamal" };
            var created = await user.Post("/api/mobile/beneficiaries/create", Beneficiary("Brother", "1000200030"));
            Assert.Equal(200, created.Status);
            // A second beneficiary with the same nickname is refused even when the account
            // differs.
            Assert.Equal(422, (await user.Post("/api/mobile/beneficiaries/create", Beneficiary("Brother", "999"))).Status);
            // A second beneficiary with the same account is refused even when the nickname
            // differs.
            Assert.Equal(422, (await user.Post("/api/mobile/beneficiaries/create", Beneficiary("Other", "1000200030"))).Status);
            long id = (long)created.Data["beneficiary"]["id"];
            Assert.Equal(200, (await user.Post("/api/mobile/beneficiaries/edit", new { id, bank_code = "7135", account_number = "555", account_type = "SAVINGS", nickname = "Bro", beneficiary_name = "Kamal" })).Status);
            var list = await user.Post("/api/mobile/beneficiaries/list");
            // After the edit the list shows the bank name looked up from code "7135", and Single
            // checks there is just one beneficiary.
            Assert.Equal("People's Bank", (string)list.Data["beneficiaries"].Single()["bank_name"]);
            Assert.Equal(200, (await user.Post("/api/mobile/beneficiaries/delete", new { id })).Status);
            // After deletion the list is empty.
            Assert.Empty((await user.Post("/api/mobile/beneficiaries/list")).Data["beneficiaries"]);
        }
}
}
