using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ApplicationCore.Common.Utils
{
    /// <summary>
    /// Hashing, file, time and cryptography helpers shared by the services.
    /// </summary>
    public static class SupportUtils
    {
        /// <summary>
        /// PEM of the server's RSA private key that the app wraps its communication key with; set
        /// from the settings at start.
        /// </summary>
        public static string RSAPrivateKey { get; set; }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text: the stored form of passwords and PINs.
        /// </summary>
        public static string CreateMD5(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>
        /// Both forms of a Sri Lankan NIC: [0] the old 9 digits and a letter, [1] the new 12
        /// digits. A number that is neither is given back in both places.
        /// </summary>
        public static string[] ConvertNIC(string nic)
        {
            nic = nic?.Trim().ToUpperInvariant() ?? "";
            if (nic.Length == 10 && nic[..9].All(char.IsDigit) && (nic[9] == 'V' || nic[9] == 'X'))
                return new[] { nic, "19" + nic[..5] + "0" + nic[5..9] };
            if (nic.Length == 12 && nic.All(char.IsDigit) && nic.StartsWith("19") && nic[7] == '0')
                return new[] { nic[2..7] + nic[8..12] + "V", nic };
            return new[] { nic, nic };
        }

        /// <summary>
        /// Copies a stored file to another path under the root and returns the new stored path; a
        /// file copied onto itself stays as it is.
        /// </summary>
        public static string CopyFile(string rootPath, string sourcePath, string destinationPath)
        {
            var source = Path.Combine(rootPath, sourcePath.TrimStart('/'));
            var destination = Path.Combine(rootPath, destinationPath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            if (Path.GetFullPath(source) != Path.GetFullPath(destination))
                File.Copy(source, destination, true);
            return "/" + destinationPath.TrimStart('/');
        }

        /// <summary>
        /// Writes base64 image data to folder/fileName under the root and returns its stored path
        /// ("/folder/fileName").
        /// </summary>
        public static string SaveBase64AsImage(string base64, string rootPath, string folder, string fileName)
        {
            var data = base64.Contains(',') ? base64[(base64.IndexOf(',') + 1)..] : base64;
            var relative = Path.Combine(folder.Trim('/'), fileName).Replace('\\', '/');
            var fullPath = Path.GetFullPath(Path.Combine(rootPath, relative));
            if (!fullPath.StartsWith(Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                throw new ArgumentException("Image path leaves the web root");
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, Convert.FromBase64String(data));
            return "/" + relative;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public static long GetCurrentTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static T LoadJsonFromFile<T>(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path));

        public static string LoadStringFromFile(string path) => File.ReadAllText(path);

        public static string Base64Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        /// <summary>
        /// Six random digits.
        /// </summary>
        public static string GenerateOTP() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

        /// <summary>
        /// RSA-OAEP (SHA-256) decryption of base64 cipher text with the server's private key.
        /// </summary>
        public static string DecryptRSA(string cipher)
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(RSAPrivateKey);
            return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipher), RSAEncryptionPadding.OaepSHA256));
        }

        /// <summary>
        /// AES-GCM under the UTF-8 bytes of the key (16, 24 or 32 characters): base64 of
        /// nonce (12 bytes), cipher text and tag (16 bytes).
        /// </summary>
        public static string EncryptStringAES(string key, string plain)
        {
            var nonce = RandomNumberGenerator.GetBytes(12);
            var data = Encoding.UTF8.GetBytes(plain);
            var cipher = new byte[data.Length];
            var tag = new byte[16];
            using var aes = new AesGcm(Encoding.UTF8.GetBytes(key), 16);
            aes.Encrypt(nonce, data, cipher, tag);
            return Convert.ToBase64String(nonce.Concat(cipher).Concat(tag).ToArray());
        }

        public static string DecryptStringAES(string key, string cipherText)
        {
            var all = Convert.FromBase64String(cipherText);
            var cipher = all[12..^16];
            var plain = new byte[cipher.Length];
            using var aes = new AesGcm(Encoding.UTF8.GetBytes(key), 16);
            aes.Decrypt(all[..12], cipher, all[^16..], plain);
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// AES-CBC with PKCS7 padding under the UTF-8 bytes of the key: the input is base64 of the
        /// IV (16 bytes) followed by the cipher text.
        /// </summary>
        public static string DecryptStringAESCBC(string key, string cipherText)
        {
            var all = Convert.FromBase64String(cipherText);
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(all[16..], all[..16]));
        }

        /// <summary>
        /// RSA PKCS#1 v1.5 SHA-256 signature (base64) over the UTF-8 data, with a PEM public key
        /// (the Android form). A missing or malformed signature or key does not verify.
        /// </summary>
        public static bool VerifySignature(string publicKeyPem, string signature, string data)
        {
            try
            {
                using var rsa = RSA.Create();
                rsa.ImportFromPem(publicKeyPem);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception e) when (e is FormatException or ArgumentException or CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// ECDSA P-256 SHA-256 signature (base64, DER) over the UTF-8 data, with the base64 public
        /// key as the device exports it (the iOS form): the uncompressed point 04|X|Y. A missing or
        /// malformed signature or key does not verify.
        /// </summary>
        public static bool VerifySignature2(string publicKey, string signature, string data)
        {
            try
            {
                var point = Convert.FromBase64String(publicKey);
                using var ecdsa = ECDsa.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = point[1..33], Y = point[33..65] }
                });
                return ecdsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            }
            catch (Exception e) when (e is FormatException or ArgumentException or CryptographicException)
            {
                return false;
            }
        }
    }
}
