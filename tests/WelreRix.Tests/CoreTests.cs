/*
 * Tests core services directly through a DI scope instead of over HTTP: the seeded database, the
 * sequence generator, JWT issue and validation, the AES helpers and NIC conversion.
 */
using System.Security.Cryptography;
using System.Text;
using ApplicationCore.Common;
using ApplicationCore.Common.Utils;
using Microsoft.Extensions.DependencyInjection;
using WelreRix.Persistance;
using WelreRix.Services.Backend;
using Xunit;

namespace WelreRix.Tests
{
    [Collection("app")]
    public class CoreTests
    {
        private readonly AppFactory _app;

        public CoreTests(AppFactory app)
        {
            _app = app;
        }

        [Fact]
        public void Schema_comes_up_with_its_seed_data()
        {
            // The DbContext and sequence generator are resolved from a scope that is disposed when
            // the test ends.
            using var scope = _app.Services.CreateScope();
            var db = _app.Get<ApplicationDBContext>(scope);
            var admin = db.Users.Single(u => u.username == "superadmin");
            // The seeded admin password is stored as the CreateMD5 hash of "123456", so the check
            // compares hashes.
            Assert.Equal(SupportUtils.CreateMD5("123456"), admin.password);
            Assert.Contains("super-permission", db.Roles.Find(admin.role).permissions);
            Assert.Contains(db.Banks, b => b.bank_code == "7010");
            Assert.Contains(db.Countries, c => c.code == "LK");
            Assert.Contains(db.Currencies, c => c.code == "USD");
        }

        [Fact]
        public async Task Nextval_gives_increasing_numbers()
        {
            using var scope = _app.Services.CreateScope();
            var sequences = _app.Get<ISequenceGenerator>(scope);
            long first = await sequences.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE);
            long second = await sequences.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE);
            // Two calls in a row must differ by exactly one; nothing else in the collection draws
            // from the sequence in between, because the collection's tests run one at a time.
            Assert.Equal(first + 1, second);
        }

        [Fact]
        public void Jwt_carries_the_claims_and_refuses_other_keys_and_expired_tokens()
        {
            var claims = new AuthData { Id = 7, Username = "u", Permissions = new() { "super-permission" } };
            const string key = "a-test-signing-key-of-enough-length-0123";
            // The negative values below show the two numbers: the third argument limits normal
            // validation and the fourth limits refresh validation.
            string token = JwtUtils.GenerateJwtToken(claims, key, 5, 10);
            var read = JwtUtils.ValidateJwtToken(token, key);
            Assert.Equal(7, read.Id);
            // IsSuperAdmin is true because the claims carry "super-permission".
            Assert.True(read.IsSuperAdmin());
            Assert.Null(JwtUtils.ValidateJwtToken(token, key + "x"));

            // An expired access lifetime fails a normal check but still passes with refresh: true.
            string expired = JwtUtils.GenerateJwtToken(claims, key, -1, 10);
            Assert.Null(JwtUtils.ValidateJwtToken(expired, key));
            Assert.NotNull(JwtUtils.ValidateJwtToken(expired, key, refresh: true));
            // When the refresh window has also passed, even a refresh check returns null.
            Assert.Null(JwtUtils.ValidateJwtToken(JwtUtils.GenerateJwtToken(claims, key, -2, -1), key, refresh: true));
        }

        [Fact]
        public void Aes_forms_round_trip_and_refuse_a_wrong_key()
        {
            // 32 ASCII characters give a 32-byte AES key.
            const string key = "0123456789abcdef0123456789abcdef";
            string cipher = SupportUtils.EncryptStringAES(key, "device~123");
            Assert.Equal("device~123", SupportUtils.DecryptStringAES(key, cipher));
            // Changing each '0' to '1' changes the key, and decrypting with it must throw;
            // ThrowsAny also accepts subclasses of CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => SupportUtils.DecryptStringAES(key.Replace('0', '1'), cipher));

            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            var iv = RandomNumberGenerator.GetBytes(16);
            // Builds a cipher the way the mobile app does: a random 16-byte IV, followed by the
            // CBC ciphertext, all in base64.
            var appCipher = Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes("payload"), iv)).ToArray());
            Assert.Equal("payload", SupportUtils.DecryptStringAESCBC(key, appCipher));
        }

        [Fact]
        public void Nic_is_given_in_both_forms()
        {
            // The old form "851234567v" is upper-cased, and the new form is built as "19"+"85",
            // then "123", then "0", then "4567", giving "198512304567"; converting back works the
            // same way.
            Assert.Equal(new[] { "851234567V", "198512304567" }, SupportUtils.ConvertNIC("851234567v"));
            Assert.Equal(new[] { "851234567V", "198512304567" }, SupportUtils.ConvertNIC("198512304567"));
            // A 12-digit NIC from 2000 has no old form, so both entries are that same number.
            Assert.Equal(new[] { "200012345678", "200012345678" }, SupportUtils.ConvertNIC("200012345678"));
        }
    }
}
