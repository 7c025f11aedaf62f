/*
 * Decodes a Base64 string and DES-decrypts the bytes into text, returning an empty string if any
 * step throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BusinessLayer
{
    public static class Decrypt
    {
        /// <summary>
        /// The same ASCII bytes serve as both the DES key and the IV, and DES needs exactly eight
        /// bytes for each.
        /// </summary>
        private static readonly byte[] GenKey = Encoding.ASCII.GetBytes("KEY_HERE");
        public static string DESDecrypt(string cryptedString)
        {
            try
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                MemoryStream observableReadStream = new MemoryStream(Convert.FromBase64String(cryptedString));
                CryptoStream ObservableCryptoStream =
                    new CryptoStream(observableReadStream, DES.CreateDecryptor(GenKey, GenKey), CryptoStreamMode.Read);
                StreamReader Observablereader = new StreamReader(ObservableCryptoStream);
                // The reader pulls the whole decrypted stream and decodes it as text.
                string cleartext = Observablereader.ReadToEnd();
                return cleartext;
            }
            catch (Exception)
            {
                // Bad Base64, bad padding or a wrong key all end here, so an empty result can mean
                // either failure or empty plaintext.
                return string.Empty;
            }
        }

    }
}
