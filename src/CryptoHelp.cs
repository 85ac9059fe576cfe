/*
 * Encrypts and decrypts a whole file with a password. A random salt is fed to PBKDF2, which
 * derives separate AES and HMAC keys. The output file holds the salt, then the IV, then the AES
 * ciphertext, then an HMAC-SHA256 over all the bytes before it. DecryptFile derives the keys again
 * from the stored salt and checks the HMAC before it decrypts anything, and a mismatch throws
 * CryptoHelpException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace 猫娘
{
    // .nyasave 存档的加密：AES-CBC，密钥由密码经 PBKDF2 派生，HMAC-SHA256 校验整份文件
    // 文件格式：盐(16) + IV(16) + 密文 + HMAC(32)
    public static class CryptoHelp
    {
        private const int SaltSize = 16;
        private const int MacSize = 32;
        /// <summary>
        /// Both methods must use the same count; changing it makes every existing file fail the
        /// HMAC check.
        /// </summary>
        private const int Iterations = 10000;

        public static void EncryptFile(string inPath, string outPath, string password)
        {
            byte[] plain = File.ReadAllBytes(inPath);
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);
            using (var aes = Aes.Create())
            using (var ms = new MemoryStream())
            {
                aes.Key = aesKey;
                // Each file gets a fresh random IV, stored in clear after the salt because
                // DecryptFile reads it back from bytes 16–31.
                aes.GenerateIV();
                ms.Write(salt, 0, salt.Length);
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var enc = aes.CreateEncryptor())
                {
                    byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                    ms.Write(cipher, 0, cipher.Length);
                }
                using (var hmac = new HMACSHA256(macKey))
                {
                    // The MAC covers the salt, IV and ciphertext written so far, so changing any
                    // of them, or deriving macKey from a different password, changes it.
                    byte[] mac = hmac.ComputeHash(ms.ToArray());
                    ms.Write(mac, 0, mac.Length);
                }
                File.WriteAllBytes(outPath, ms.ToArray());
            }
        }

        // 密码错误或文件损坏时抛出 CryptoHelpException
        public static void DecryptFile(string inPath, string outPath, string password)
        {
            byte[] data = File.ReadAllBytes(inPath);
            // The minimum is salt, IV, one 16-byte AES block and the MAC, which is 80 bytes.
            if (data.Length < SaltSize + 16 + 16 + MacSize)
                throw new CryptoHelpException("file too short");
            byte[] salt = new byte[SaltSize];
            System.Array.Copy(data, salt, SaltSize);
            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);
            int bodyLength = data.Length - MacSize;
            using (var hmac = new HMACSHA256(macKey))
            {
                byte[] mac = hmac.ComputeHash(data, 0, bodyLength);
                int diff = 0;
                // ORs together the XOR of every byte pair, so all 32 bytes are compared before the
                // decision; any differing byte leaves diff non-zero.
                for (int i = 0; i < MacSize; i++) diff |= mac[i] ^ data[bodyLength + i];
                if (diff != 0) throw new CryptoHelpException("wrong password or damaged file");
            }
            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                byte[] iv = new byte[16];
                System.Array.Copy(data, SaltSize, iv, 0, 16);
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                {
                    int start = SaltSize + 16;
                    // The ciphertext runs from byte 32 up to the MAC; for example, a 112-byte file
                    // gives 112 - 32 - 32 = 48 bytes.
                    File.WriteAllBytes(outPath, dec.TransformFinalBlock(data, start, bodyLength - start));
                }
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                // The two GetBytes calls take consecutive output, so the AES and MAC keys differ;
                // the order must be the same in both methods.
                aesKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }
    }

    /// <summary>
    /// Exception type that carries only a message.
    /// </summary>
    public class CryptoHelpException : ApplicationException
    {
        public CryptoHelpException(string msg) : base(msg)
        {
        }
    }
}
