/*
 * Builds a machine identifier by querying WMI hardware properties and hashing what it reads into a
 * dashed hex string. It also encrypts and decrypts strings with a key derived from a passphrase.
 * The identifier method walks the class/property pairs in order, keeps at most one value per pair,
 * and hashes the concatenation; an identifier is produced even when every query fails. Encrypt and
 * Decrypt share the same salt, key size, mode and initialization vector, so Decrypt reads back
 * Encrypt's output only when given the same passphrase.
 */
using log4net;
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Ixrero.Lesen.Utils
{
    public class IdentificationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IdentificationHelper));

        public static string GenerateMachineIdentification()
        {
            // Each row pairs a WMI class with one of its properties. The values found are
            // concatenated in this order before hashing, so reordering or adding rows changes
            // every resulting identifier.
            string[,] identificationClasses = {
                                                {"Win32_Processor", "UniqueId"},
                                                {"Win32_Processor", "ProcessorId"},
                                                {"Win32_BIOS", "SMBIOSBIOSVersion"},
                                                {"Win32_BIOS", "IdentificationCode"},
                                                {"Win32_BIOS", "SerialNumber"},
                                                {"Win32_BaseBoard", "SerialNumber"}
                                            };

            // {0} takes the class and {1} the property, so the BIOS serial row becomes "SELECT
            // SerialNumber FROM Win32_BIOS".
            string query = "SELECT {1} FROM {0}";
            var tmpString = new StringBuilder();
            for (int i = 0; i < identificationClasses.GetLength(0); i++)
            {
                var searcher = new ManagementObjectSearcher(string.Format(query, identificationClasses[i, 0], identificationClasses[i, 1]));
                try
                {
                    // Only the first instance whose property is a non-null string contributes a
                    // line; instances with null values are logged and passed over.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        var token = mo[identificationClasses[i, 1]] as string;
                        string log = identificationClasses[i, 0] + " - " + identificationClasses[i, 1] + ": ";
                        if (token != null)
                        {
                            tmpString.AppendLine(token);
                            log += token;
                            Log.Debug(log);
                            break;
                        }

                        Log.Debug(log);
                    }
                }
                catch (Exception)
                {
                    // A failing query is logged and skipped, so the remaining pairs still
                    // contribute to the identifier.
                    Log.Error("Can't read " + identificationClasses[i, 0] + " - " + identificationClasses[i, 1]);
                }
            }

            string deviceId = tmpString.ToString();
            // Hashing happens only when at least one value was read; otherwise the builder stays
            // empty and the fallback below applies.
            if (!string.IsNullOrEmpty(deviceId))
            {
                var md5 = new MD5CryptoServiceProvider();
                byte[] idAsByteBuffer = new ASCIIEncoding().GetBytes(tmpString.ToString());
                idAsByteBuffer = md5.ComputeHash(idAsByteBuffer);
                tmpString.Clear();
                // Writes each of the 16 hash bytes as two uppercase hex digits and puts a dash
                // before every even index after 0, giving eight groups of four digits joined by
                // dashes.
                for (int i = 0; i < idAsByteBuffer.Length; i++)
                {
                    if (i > 0 && i % 2 == 0)
                    {
                        tmpString.Append('-');
                    }

                    tmpString.AppendFormat("{0:X2}", idAsByteBuffer[i]);
                }
            }

            deviceId = tmpString.ToString();

            if (string.IsNullOrEmpty(deviceId))
            {
                // The fallback lets callers always receive a non-empty identifier, even when no
                // hardware value could be read.
                deviceId = "noMachineIdCreated";
            }

            return deviceId;
        }

        /// <summary>
        /// Key length in bits; dividing by 8 requests 32 bytes from the derivation.
        /// </summary>
        private const int Keysize = 256;
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
        private static readonly byte[] InitVectorBytes = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

        public static string Encrypt(string plainText, string passPhrase)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Derives the key from the passphrase and the shared salt, so the same passphrase
            // yields the same key in both Encrypt and Decrypt.
            using (var password = new Rfc2898DeriveBytes(passPhrase, Salt))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (var decryptor = symmetricKey.CreateEncryptor(keyBytes, InitVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the padded last block into the memory
                                // stream; reading the buffer before this call would miss the final
                                // block.
                                cryptoStream.FlushFinalBlock();
                                return Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Expects Base64 text as produced by Encrypt; input that is not valid Base64 makes
            // FromBase64String throw a FormatException.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, Salt))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, InitVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The ciphertext length bounds the plaintext length because
                                // padding only adds bytes, and only the byte count returned by
                                // Read is decoded.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

    }
}
