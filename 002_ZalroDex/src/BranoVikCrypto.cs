/*
 * Client-side key management for users and their node keys. Passwords become keys through
 * PBKDF2-HMAC-SHA256, implemented in this file. At registration, a random salt and a derived
 * master key protect a new RSA-2048 private key with AES-128-CBC, and a random node key is
 * RSA-encrypted with the new public key. After login, InitAfterLogin loads the stored encrypted
 * keys into static fields, and SetUserKey decrypts a node key into a per-user cache. All state
 * lives in static fields shared by every caller, so the setters must run before DecryptRsa or
 * GenerateRsaKeys can use it.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace ZalroDex
{
    /// <summary>
    /// Implements PBKDF2 from RFC 8018 with HMAC-SHA256, so each output block is 32 bytes.
    /// </summary>
    public class PBKDF2
    {
        /// <summary>
        /// This single HMAC object is re-initialised for every block and round, so an instance
        /// carries state between calls; each caller in this file creates its own instance.
        /// </summary>
        private readonly IMac hMac = new HMac(new Sha256Digest());

        /// <summary>
        /// Computes one output block for block index iBuf: U1 = HMAC(P, S || iBuf), then each
        /// further round hashes the previous U, and every U is XORed into outBytes starting at
        /// outOff.
        /// </summary>
        private void F (byte[] P, byte[] S, int c, byte[] iBuf, byte[] outBytes, int outOff)
        {
            byte[] state = new byte[hMac.GetMacSize()];
            var param = new KeyParameter(P);
            hMac.Init(param);
            // A null salt leaves only the 4-byte block index in the first HMAC input.
            if(S != null)
            {
                hMac.BlockUpdate(S, 0, S.Length);
            }
            hMac.BlockUpdate(iBuf, 0, iBuf.Length);
            hMac.DoFinal(state, 0);

            Array.Copy(state, 0, outBytes, outOff, state.Length);
            // c counts all rounds, including the first one above: with c of 1 only U1 is written,
            // and with 1024 there are 1023 more XORed rounds.
            for (int count = 1; count != c; count++)
            {
                hMac.Init(param);
                hMac.BlockUpdate(state, 0, state.Length);
                hMac.DoFinal(state, 0);

                for (int j = 0; j != state.Length; j++)
                {
                    outBytes[outOff + j] ^= state[j];
                }
            }

        }
        /// <summary>
        /// Writes i big-endian into the first four bytes; for example, i of 1 gives 00 00 00 01,
        /// which is the block index appended after the salt.
        /// </summary>
        private static void IntToBytes(byte[] Buffer, int i)
        {
            Buffer[0] = (byte) (i >> 24);
            Buffer[1] = (byte) (i >> 16);
            Buffer[2] = (byte) (i >> 8);
            Buffer[3] = (byte) i;
        }
        /// <summary>
        /// Returns the first dkLen bytes of the concatenated blocks T1, T2, and so on.
        /// </summary>
        public byte[] GenerateDerivedKey(int dkLen, byte[] mPassword, byte[] mSalt, int mIterationCount)
        {
            int hLen = hMac.GetMacSize();
            // Ceiling division for the block count: dkLen 16 with hLen 32 gives l of 1 (16 bytes
            // kept of 32), and dkLen 40 gives 2 blocks (64 bytes, of which the first 40 are kept).
            int l = (dkLen + hLen - 1) / hLen;
            byte[] iBuf = new byte[4];
            byte[] outBytes = new byte[l * hLen];

            for(int i = 1; i <= l; i++)
            {
                IntToBytes(iBuf, i);
                F(mPassword, mSalt, mIterationCount, iBuf, outBytes, (i-1) * hLen);
            }
            byte[] key = new byte[dkLen];
            System.Buffer.BlockCopy(outBytes, 0, key, 0, dkLen);
            return key;
        }

    }
    public static class BranoVikCrypto
    {

        /// <summary>
        /// Decrypted node keys keyed by user id, filled only through SetUserKey.
        /// </summary>
        static Dictionary<int, string> userKey = new Dictionary<int, string>();

        /// <summary>
        /// After InitAfterLogin, masterKeyPassword holds the PBKDF2 hash of the password rather
        /// than the password itself, and rsaPrivateKey holds the AES-encrypted private key, which
        /// DecryptRsa opens using masterKeyPassword, aesIv and aesSalt.
        /// </summary>
        static string masterKeyPassword = "";
        static string masterKeySalt = "";
        static string rsaPrivateKey = "";
        static string rsaPublicKey = "";
        static string aesIv = "";
        static string aesSalt = "";

        /// <summary>
        /// RSA-encrypts a node key for the holder of toUserPublicKey; it returns an empty string
        /// when that key is null or empty.
        /// </summary>
        public static string Encrypt(
            string nodeKey, 
            string toUserPublicKey)
        {
            return EncryptRsa(nodeKey, toUserPublicKey);
        }
        static void SetRsaKeys(string publicKey, string privateKey)
        {
            rsaPublicKey = publicKey;
            rsaPrivateKey = privateKey;
        }
        
        static void SetAesIvAndSalt(string iv, string salt)
        {
            aesIv = iv;
            aesSalt = salt;
        }
        /// <summary>
        /// Stores the derived hash, so the same password with a different salt gives a different
        /// master key.
        /// </summary>
        static void SetMasterKey(string password, string salt)
        {
            masterKeyPassword = HashPassword(password, salt);
            masterKeySalt = salt;
        }
       

        /// <summary>
        /// 32 random bytes encode to a 44-character base64 string.
        /// </summary>
        static string GenerateSalt()
        {
            var randomBytes = new byte[32];
            var random = new SecureRandom();
            random.NextBytes(randomBytes);
            var salt64 = Convert.ToBase64String(randomBytes);
            return salt64;
        }
        /// <summary>
        /// The salt comes from the login plus a fixed suffix, so the same login and password always
        /// give the same result, unlike the master key, which uses a random salt.
        /// </summary>
        public static string GetLoginPassword(string login, string password)
        {
            var mixedLogin = login + "LOGIN_SALT_PLACEHOLDER";
            return HashPassword(password, mixedLogin);
        }
        /// <summary>
        /// Derives 16 bytes over 1024 iterations; their base64 form is always 24 characters ending
        /// in "==".
        /// </summary>
        static string HashPassword(string password, string salt)
        {
            PBKDF2 gen = new PBKDF2();
            byte[] bPassword = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] bSalt = System.Text.Encoding.UTF8.GetBytes(salt);
            byte[] key = gen.GenerateDerivedKey(16, bPassword, bSalt, 1024);

            var password64 = Convert.ToBase64String(key);
            return password64;
        }
        /// <summary>
        /// Creates a 2048-bit RSA pair, stores the base64 public and private forms in the static
        /// fields, and returns the private key AES-encrypted under the master key. It returns null
        /// when no master key has been set.
        /// </summary>
        static string[] GenerateRsaKeys()
        {
            if(string.IsNullOrEmpty(masterKeyPassword))
            {
                return null;
            }
            var random = new SecureRandom();
            // Hex 10001 is the public exponent 65537.
            var exponent = new BigInteger("10001", 16);
            var keyGen =  new RsaKeyPairGenerator();
            var keyGenParameters =  new RsaKeyGenerationParameters(exponent, random, 2048, 1);
            keyGen.Init(keyGenParameters);
            var keypair = keyGen.GenerateKeyPair();

            // The public key is kept as base64 DER SubjectPublicKeyInfo, the form
            // PublicKeyFactory.CreateKey reads in EncryptRsa.
            var publicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keypair.Public);
            var publicKeyBytes = publicKeyInfo.ToAsn1Object().GetDerEncoded();
            rsaPublicKey = Convert.ToBase64String(publicKeyBytes);

            var privateKeyParameters = (RsaPrivateCrtKeyParameters) keypair.Private;
            var privateKeyInfo = new Pkcs8Generator(keypair.Private);
            Org.BouncyCastle.Utilities.IO.Pem.PemObject pemObject = privateKeyInfo.Generate();
            byte[] privateKeyBytes = pemObject.Content;
            // The base64 PKCS#8 private-key bytes are kept unencrypted in rsaPrivateKey; only the
            // returned copy is encrypted.
            rsaPrivateKey = Convert.ToBase64String(privateKeyBytes);

            // Layout: [0] AES salt, [1] AES IV, [2] encrypted private key, [3] public key, all
            // base64.
            var cryptedKeys = new string[4];
            var cryptedPrivateKey = EncryptAes(rsaPrivateKey, masterKeyPassword);
            cryptedKeys[0] = cryptedPrivateKey[0];
            cryptedKeys[1] = cryptedPrivateKey[1];
            cryptedKeys[2] = cryptedPrivateKey[2];
            cryptedKeys[3] = rsaPublicKey;
            return cryptedKeys;
        }
        /// <summary>
        /// Encrypts a fresh 44-character random string with this user's own public key; DecryptRsa
        /// later returns that 44-byte plaintext as a string.
        /// </summary>
        static string GenerateNodeKey()
        {
            var randomKey = GenerateSalt();
            return EncryptRsa(randomKey, rsaPublicKey, rsaPrivateKey);
        }
        /// <summary>
        /// Returns an empty string when there is no public key; otherwise it returns the base64 of
        /// an RSA PKCS#1 v1.5 ciphertext.
        /// </summary>
        static string EncryptRsa(string data64, string sPublicKey)
        {
            if(string.IsNullOrEmpty(sPublicKey))
            {
                return "";
            }
            // The UTF-8 bytes of the text are encrypted as they stand, not base64-decoded. With a
            // 2048-bit key, PKCS#1 v1.5 fits at most 245 bytes.
            byte[] data = Encoding.UTF8.GetBytes(data64);
            var publicKeyBytes = Convert.FromBase64String(sPublicKey);
            var publicKeyParameters = (RsaKeyParameters) PublicKeyFactory.CreateKey(publicKeyBytes);
            var engine = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");
            engine.Init(true, publicKeyParameters);
            var encrypted = engine.ProcessBytes(data);
            // The RSA cipher buffers its input, so the whole ciphertext comes from DoFinal.
            encrypted = engine.DoFinal();
            var encryptedStr = Convert.ToBase64String(encrypted);
            return encryptedStr;
        }

        /// <summary>
        /// Returns an empty string if either key is null or empty; otherwise it encrypts with the
        /// public key exactly as the two-argument overload does.
        /// </summary>
        static string EncryptRsa(string data64, string sPublicKey, string sPrivateKey)
        {
            if (string.IsNullOrEmpty(sPublicKey) || string.IsNullOrEmpty(sPrivateKey))
            {
                return "";
            }
            byte[] data = Encoding.UTF8.GetBytes(data64);
            var publicKeyBytes = Convert.FromBase64String(sPublicKey);
            var publicKeyParameters = (RsaKeyParameters) PublicKeyFactory.CreateKey(publicKeyBytes);
            var encrypt = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");
            encrypt.Init(true, publicKeyParameters);
            var encrypted = encrypt.ProcessBytes(data);
            encrypted = encrypt.DoFinal();
            var encryptedStr = Convert.ToBase64String(encrypted);
            return encryptedStr;
        }

        /// <summary>
        /// Derives a 16-byte key from password and a random 8-byte salt (PBKDF2, 1024 rounds),
        /// encrypts with AES-CBC under a random 16-byte IV and PKCS7 padding, and returns [salt,
        /// IV, ciphertext] as base64.
        /// </summary>
        static string[] EncryptAes(string data, string password)
        {
            var ret = new string[3];
            var plainText = Encoding.UTF8.GetBytes(data);
            var passwordBytes = Encoding.UTF8.GetBytes(password);
            var random = new SecureRandom();
            var iv = new byte[16];
            var saltBytes = new byte[8];
            random.NextBytes(iv);
            random.NextBytes(saltBytes);
            var pbkdf2 = new PBKDF2();
            var key = pbkdf2.GenerateDerivedKey(16, passwordBytes, saltBytes, 1024);

            var aes = new CbcBlockCipher(new AesEngine());
            var parameters = new ParametersWithIV(new KeyParameter(key), iv);
            var padding = new Pkcs7Padding();
            var cipher = new PaddedBufferedBlockCipher(aes, padding);
            cipher.Reset();
            cipher.Init(true, parameters);
            var processedBytes = cipher.ProcessBytes(plainText);
            var outputBytes = cipher.DoFinal();
            // Joins the output of ProcessBytes with the final padded block; for example, 100
            // plaintext bytes give 96 plus 16, or 112 bytes, and a multiple of 16 gains one full
            // padding block.
            var finalOutput = new byte[processedBytes.Length + outputBytes.Length];
            System.Buffer.BlockCopy(processedBytes, 0, finalOutput, 0, processedBytes.Length);
            System.Buffer.BlockCopy(outputBytes, 0, finalOutput, processedBytes.Length, outputBytes.Length);
            ret[0] = Convert.ToBase64String(saltBytes);
            ret[1] = Convert.ToBase64String(iv);
            ret[2] = Convert.ToBase64String(finalOutput);
            return ret;
        }

        /// <summary>
        /// Wraps a base64 body in PEM header and footer lines, starting a new line before every
        /// 64th character. A 130-character key yields body lines of 64, 64 and 2 characters,
        /// followed by the footer and a trailing newline.
        /// </summary>
        static string ToX509PrivateKey(string key, string label)
        {
            var pem = "";
            var header = "-----BEGIN " + label + "-----";
            var footer = "-----END " + label + "-----\n";
            pem = pem + header;
            for (var i = 0; i < key.Length; i++)
            {
                if(i % 64 == 0)
                {
                    pem = pem + "\n";
                }
                pem += key[i];
            }
            pem = pem + "\n";
            pem = pem + footer;
            return pem;
        }

        /// <summary>
        /// Order matters: SetUserKey decrypts via DecryptRsa, which needs the RSA keys, AES IV and
        /// salt, and master key set by the three calls before it.
        /// </summary>
        public static async Task InitAfterLogin(BranoVikUser me, string password)
        {
            await Task.Run(() =>
            {
                SetRsaKeys(me.rsaKeys.publicKey, me.rsaKeys.privateKey);
                SetAesIvAndSalt(me.rsaKeys.aesIv, me.rsaKeys.aesSalt);
                SetMasterKey(password, me.salt);
                SetUserKey(me.id, me.nodeKey);
            });
        }

        /// <summary>
        /// Builds the registration request. SetMasterKey must run before GenerateRsaKeys, which
        /// returns null without it, and GenerateNodeKey needs the rsaPublicKey that GenerateRsaKeys
        /// sets.
        /// </summary>
        public static SubscribeRequest InitBeforeRegister(string login, string password, string email, string hint)
        {
            var masterKeySalt = GenerateSalt();
            var loginPassword = GetLoginPassword(login, password);
            SetMasterKey(password, masterKeySalt);
            var cryptedRsaKeys = GenerateRsaKeys();
            var cryptedNodeKey= GenerateNodeKey();
            SubscribeRequest subscribeRequest = default(SubscribeRequest);
            subscribeRequest.login = login;
            subscribeRequest.password = loginPassword;
            subscribeRequest.salt = masterKeySalt;
            // This label matches EncryptAes: a 16-byte AES key in CBC mode, derived over 1024
            // iterations.
            subscribeRequest.rsaKeys.dekInfo.type = "AES-128-CBC:1024";
            subscribeRequest.rsaKeys.dekInfo.salt = cryptedRsaKeys[0];
            subscribeRequest.rsaKeys.dekInfo.iv = cryptedRsaKeys[1];
            subscribeRequest.rsaKeys.privateKey = cryptedRsaKeys[2];
            subscribeRequest.rsaKeys.publicKey = cryptedRsaKeys[3];
            subscribeRequest.nodeKey = cryptedNodeKey;
            subscribeRequest.clue = hint;
            subscribeRequest.email = email;
            return subscribeRequest;
        }

        /// <summary>
        /// Replaces any cached key for id with the RSA-decrypted key; errors are sent to DistantLog
        /// instead of thrown.
        /// </summary>
        public static void SetUserKey(int id, string key)
        {
            if(userKey.ContainsKey(id))
            {
                // Removing first lets a repeated id overwrite its entry; if decryption then
                // throws, the id is left with no entry.
                userKey.Remove(id);
            }
            try
            {
                userKey.Add(id, DecryptRsa(key));
            }
            catch (Exception e)
            {
                BranoVikClientController.DistantLog(e);
            }
        }

        public static string GetUserKey(int id)
        {
            if (userKey.ContainsKey(id))
            {
                return userKey[id];
            }
            return null;
        }
        /// <summary>
        /// Unlike GetUserKey, this throws when id is missing. Escaping turns base64 '+', '/' and
        /// '=' into %2B, %2F and %3D.
        /// </summary>
        public static string GetUserKeyEscaped(int id)
        {
            if (userKey.ContainsKey(id))
            {
                return  Uri.EscapeDataString(userKey[id]);
            }
            throw new Exception("Key not found");
        }

        /// <summary>
        /// Returns an empty string without a stored private key or input; returns null when RSA
        /// decryption fails.
        /// </summary>
        public static string DecryptRsa(string data64)
        {
            if (string.IsNullOrEmpty(rsaPrivateKey) || string.IsNullOrEmpty(data64))
            {
                return "";
            }
            var encrypted = Convert.FromBase64String(data64);
            // AES failures here are outside the try blocks and reach the caller; SetUserKey
            // catches them.
            var aesKey = DecryptAes(rsaPrivateKey, masterKeyPassword, aesIv, aesSalt);

            RsaPrivateCrtKeyParameters privateKeyParameters;
            // First reads the key as PKCS#8 "PRIVATE KEY"; if that cast or parse throws, it
            // rereads it as a traditional "RSA PRIVATE KEY", which PemReader returns as a key
            // pair.
            try
            {
                string key = ToX509PrivateKey(aesKey, "PRIVATE KEY");
                PemReader pemReader = new PemReader(new System.IO.StringReader(key));
                privateKeyParameters = (RsaPrivateCrtKeyParameters)pemReader.ReadObject();
            }
            catch (Exception )
            {
                string key = ToX509PrivateKey(aesKey, "RSA PRIVATE KEY");
                PemReader pemReader = new PemReader(new System.IO.StringReader(key));
                var keyPair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
                privateKeyParameters = (RsaPrivateCrtKeyParameters)keyPair.Private;
            }
            var engine = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");
            engine.Init(false, privateKeyParameters);
            string ret = null;
            byte[] decrypted = null;
            try
            {
                engine.ProcessBytes(encrypted);
                decrypted = engine.DoFinal();
                // Plaintexts over 32 bytes are returned as UTF-8 text, while shorter ones are
                // returned as base64 of the raw bytes; the 44-byte node key from GenerateNodeKey
                // is therefore returned as its own 44-character string.
                if (decrypted.Length > 32)
                {
                    ret = Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
                }
                else
                {
                    ret = Convert.ToBase64String(decrypted);
                }
            }catch(Exception e)
            {
                BranoVikClientController.DistantLog(e);
            }
            // A failed decryption leaves decrypted null and returns the null ret.
            if (decrypted != null && decrypted.Length > 44)
            {
                // Above 44 bytes, the text is taken as base64 and decoded once more; for example,
                // 60 base64 characters decode to 45 bytes, which are returned as UTF-8.
                byte[] from64 = Convert.FromBase64String(ret);                
                string str = Encoding.UTF8.GetString(from64, 0, from64.Length);
                return str;
            }
            else
            {
                return ret;
            }
        }
         
        /// <summary>
        /// Reverses EncryptAes: the key is rebuilt from password and salt with the same 16 bytes
        /// and 1024 iterations, and the plaintext is returned as UTF-8.
        /// </summary>
        public static string DecryptAes(string data, string password, string iv, string salt)
        {
            var theIv = Convert.FromBase64String(iv);
            var theSalt = Convert.FromBase64String(salt);
            var cipherText = Convert.FromBase64String(data);
            var passwordBytes = Encoding.UTF8.GetBytes(password);
            PBKDF2 pbkdf2 = new PBKDF2();
            var key = pbkdf2.GenerateDerivedKey(16, passwordBytes, theSalt, 1024);

            var aes = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");
            var parameters = new ParametersWithIV(new KeyParameter(key), theIv);
            aes.Init(false, parameters);
            var processedBytes = aes.ProcessBytes(cipherText);
            var outputBytes = aes.DoFinal();
            var finalOutput = new byte[processedBytes.Length + outputBytes.Length];
            Buffer.BlockCopy(processedBytes, 0, finalOutput, 0, processedBytes.Length);
            Buffer.BlockCopy(outputBytes, 0, finalOutput, processedBytes.Length, outputBytes.Length);
            return Encoding.UTF8.GetString(finalOutput, 0, finalOutput.Length);
        }

    }
}
