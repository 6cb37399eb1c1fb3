/*
 * Turns strings into Base64 TripleDES ciphertext and back, using a key and IV derived from the
 * password and salt held in Constants. Callers go through the lazily created Instance. The public
 * Encypt and Decrypt return an empty string for null or empty input and otherwise hand off to the
 * generic Encrypt and Decrypt, which derive identical key and IV bytes from identical inputs, so
 * output of one can be fed to the other. Creating the instance also configures log4net.
 */
using System;
using System.Data;

using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZENTENOR
{
    public class CryptoHelper
    {
        private static CryptoHelper m_Instance = null;

        private CryptoHelper() 
        {
            // Configure with no arguments loads log4net settings from the application
            // configuration file; this runs once, when Instance first creates the object.
            log4net.Config.XmlConfigurator.Configure();
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZENTENOR.CryptoHelper));

        public static CryptoHelper Instance
        {

            get
            {
                // The first read creates the object; later reads return that same object.
                if (m_Instance == null)
                {
                    m_Instance = new CryptoHelper();
                }
                return m_Instance;
            }
        }

        #region TripleDES encryption
        /**
     * encryptTripleDESStr
     * 
     * @param sPlaintext
     * @return
     */
        public string Encypt(string sPlaintext)
        {

            string sResult = string.Empty;

            // Null and "" both return "" without encrypting, so an empty value passes through
            // Encypt and Decrypt unchanged.
            if (sPlaintext == null || sPlaintext.Equals(string.Empty))
                return sResult;

            sResult = Encrypt<TripleDESCryptoServiceProvider>(sPlaintext, Constants.CRYPTO_PASSWORD, Constants.CRYPTO_SALT);

            return sResult;
        }

        /**
         * decryptTripleDESStr
         * 
         * @param sEncrypted
         * @return
         */
        public String Decrypt(string sEncrypted)
        {

            string sResult = string.Empty;

            // Same guard as Encypt. Text that is not valid Base64 makes Convert.FromBase64String
            // throw FormatException, which is not caught here.
            if (sEncrypted == null || sEncrypted.Equals(string.Empty))
                return sResult;


            sResult = Decrypt<TripleDESCryptoServiceProvider>(sEncrypted, Constants.CRYPTO_PASSWORD, Constants.CRYPTO_SALT);

            return sResult;
        }

        private string Encrypt<T>(string value, string password, string salt)
    where T : SymmetricAlgorithm, new()
        {
            // PBKDF2 over the password, with the salt encoded as UTF-16, using this constructor's
            // default iteration count.
            DeriveBytes rgb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));

            SymmetricAlgorithm algorithm = new T();

            // KeySize and BlockSize are in bits, and >> 3 divides by 8; for TripleDES's defaults
            // of 192 and 64 this takes 24 key bytes, then the next 8 bytes as IV. Decrypt must
            // request them in the same order to get the same values.
            byte[] rgbKey = rgb.GetBytes(algorithm.KeySize >> 3);
            byte[] rgbIV = rgb.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform transform = algorithm.CreateEncryptor(rgbKey, rgbIV);

            using (MemoryStream buffer = new MemoryStream())
            {
                // Disposing the writer and then the CryptoStream flushes the last padded block
                // into buffer, which is why ToArray comes after these blocks; MemoryStream.ToArray
                // still works after the CryptoStream has closed it.
                using (CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Write))
                {
                    // The plaintext is encoded as UTF-16, and the StreamReader in Decrypt must use
                    // the same encoding.
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.Unicode))
                    {
                        writer.Write(value);
                    }
                }

                // Base64 keeps the ciphertext printable, so it can be stored in text such as XML.
                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        private string Decrypt<T>(string text, string password, string salt)
            where T : SymmetricAlgorithm, new()
        {
            DeriveBytes rgb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));

            SymmetricAlgorithm algorithm = new T();

            byte[] rgbKey = rgb.GetBytes(algorithm.KeySize >> 3);
            byte[] rgbIV = rgb.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform transform = algorithm.CreateDecryptor(rgbKey, rgbIV);

            // Reverses Encrypt's steps: Base64 decode, decrypt while reading, then decode the
            // UTF-16 text.
            using (MemoryStream buffer = new MemoryStream(Convert.FromBase64String(text)))
            {
                using (CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.Unicode))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the message at Error level between two banner lines.
        /// </summary>
        private void LogError(string msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }

    }
}
