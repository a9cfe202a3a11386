/*
 * Plays a mobile client against the test server. Each instance gets a distinct email, NIC and
 * phone number. It encrypts its device id with the configured OTP key to obtain an OTP token,
 * reads the OTP straight from the database instead of receiving it, and then registers, saves the
 * device and signs in. The bearer token and database id it stores are what Post and AddCard depend
 * on, so Registered must be called first.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WelreRix.Persistance;
using Xunit;

namespace WelreRix.Tests
{
    /// <summary>
    /// Does what the app does: encrypts as it does, asks for an OTP, registers and signs in.
    /// </summary>
    public class MobileApp
    {
        /// <summary>
        /// A static counter, seeded from the tick count, so identities differ between runs;
        /// Interlocked.Increment keeps them unique across instances within a run.
        /// </summary>
        private static int _next = Environment.TickCount % 100000;
        private readonly AppFactory _app;
        private readonly IConfiguration _settings;

        public Api Api => _app.Api;
        /// <summary>
        /// Token stays null until Registered signs in; Device is a fresh GUID per instance.
        /// </summary>
        public string Email, Nic, Phone, Pin = "1234", Device = Guid.NewGuid().ToString(), Token;
        public long Id;

        public MobileApp(AppFactory app)
        {
            _app = app;
            _settings = app.Services.GetRequiredService<IConfiguration>();
            int n = Interlocked.Increment(ref _next);
            Email = $"user{n}@mail.local";
            // With n = 4321, Nic is "850004321V" and Phone is "770004321", because D7 pads to
            // seven digits.
            Nic = $"85{n:D7}V";
            Phone = $"77{n:D7}";
        }

        public async Task<string> OtpToken()
        {
            using var aes = Aes.Create();
            // The OTP secret is used as a UTF-8 key after removing hyphens; the result must be 16,
            // 24 or 32 bytes or the Key setter throws.
            aes.Key = Encoding.UTF8.GetBytes(_settings["OTPSecretKey"].Replace("-", ""));
            var iv = RandomNumberGenerator.GetBytes(16);
            // Uses the same IV-then-ciphertext base64 layout that DecryptStringAESCBC reads.
            var payload = Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(Device), iv)).ToArray());
            return (string)(await Api.Post("/api/mobile/general/otp-token", new { payload })).Data["token"];
        }

        /// <summary>
        /// Reads the OTP stored for this timestamp; Single throws unless exactly one request
        /// matches.
        /// </summary>
        public string OtpOf(string timestamp)
        {
            using var scope = _app.Services.CreateScope();
            return _app.Get<ApplicationDBContext>(scope).OtpRequests.Single(o => o.timestamp == timestamp).otp;
        }

        /// <summary>
        /// Registers through the OTP flow, saves the device and signs in.
        /// </summary>
        public async Task<MobileApp> Registered()
        {
            // The contact number is sent with the "94" prefix, while register later sends
            // dial_code and the bare Phone.
            var sent = await Api.Post("/api/mobile/general/send-otp1", new { type = "REGISTER", email = Email, contact_no = "94" + Phone, _token = await OtpToken() });
            string timestamp = (string)sent.Data["timestamp"];
            // The OTP is verified before register is called.
            Assert.Equal(200, (await Api.Post("/api/mobile/general/verify-otp", new { otp = OtpOf(timestamp), timestamp })).Status);
            const string image = "iVBORw0KGgo=";
            var registered = await Api.Post("/api/mobile/users/register", new
            {
                first_name = "Nimal", last_name = "Perera", dial_code = "+94", phone_no = Phone, uid_type = "NIC", uid = Nic, nic = Nic,
                email = Email, password = Pin, address_line1 = "1 Main St", address_line2 = "Deira", city = "Dubai", country = "AE", default_language = "en",
                user_image = image, image1 = image, security_questions = new[] { new { question_id = 1, answer = "Rex" } }
            });
            // On failure the reply body becomes the assertion message.
            Assert.True(registered.Status == 200, registered.Data.ToString());
            // Saves Device to this NIC; the device and biometric tests build on this record.
            Assert.Equal(200, (await Api.Post("/api/mobile/general/save-device", new { uid = Nic, device_name = "Pixel", device_alias = "mine", device_uuid = Device, last_location = "Dubai", last_login_at = DateTime.Now })).Status);
            var signIn = await Api.Post("/api/mobile/auth/sign-in", new { Username = Email, Password = Pin });
            Assert.Equal(200, signIn.Status);
            Token = (string)signIn.Data["token"];
            using var scope = _app.Services.CreateScope();
            // Looks up the database id by email, since AddCard and the card tests use it in the
            // callback path.
            Id = _app.Get<ApplicationDBContext>(scope).MobileUsers.Single(u => u.email == Email).id;
            return this;
        }

        /// <summary>
        /// Sends the stored token, so calls made before Registered go without authorization.
        /// </summary>
        public Task<Api.Reply> Post(string path, object body = null) => Api.Post(path, body, Token);

        /// <summary>
        /// Adds a card through the gateway's add-card page and callback; answers its id.
        /// </summary>
        public async Task<string> AddCard()
        {
            var payload = await Post("/api/mobile/ipg/add-card-payload");
            // The gateway callback is posted with no token, carrying the payload's callback_data
            // as the raw body; its reply is not checked.
            await Api.Post($"/api/mobile/ipg/add-card-callback/{Id}", raw: (string)payload.Data["callback_data"]);
            return (string)payload.Data["card_id"];
        }
    }
}
