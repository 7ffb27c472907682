/*
 * Turns a password into a reversible text token and back. Encrypt encodes the string as UTF-16
 * bytes, runs them through TripleDES, base64-encodes the result and writes every base64 character
 * as two hex digits; Decrypt undoes those steps in reverse order. Both directions call CreateDES,
 * so they depend on it building the same key and IV from the one constant each time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Setup
{
    /// <summary>
    /// Encrypt and decrypt password.
    /// </summary>
    public static class PasswordEncryptor
    {
        /// <summary>
        /// CreateDES hashes this text into the TripleDES key, so changing it makes every token
        /// produced earlier unreadable by Decrypt.
        /// </summary>
        private const string key = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Encrypt password.
        /// </summary>
        /// <param name="plainPassword">Plain text password to encrypt.</param>
        public static string Encrypt(string plainPassword)
        {
            TripleDES des = CreateDES();
            ICryptoTransform ct = des.CreateEncryptor();
            byte[] input = Encoding.Unicode.GetBytes(plainPassword);
            // With the default PKCS7 padding the output is rounded up to whole 8-byte blocks: "ab"
            // gives 4 UTF-16 bytes, padded to 8, which base64 turns into 12 characters and
            // ToHexString into 24.
            byte[] array = ct.TransformFinalBlock(input, 0, input.Length);
            string base64 = Convert.ToBase64String(array);
            return ToHexString(base64);
        }

        /// <summary>
        /// Decrypt password.
        /// </summary>
        /// <param name="cryptedPassword">Crypted text to be decripted.</param>
        public static string Decrypt(string cryptedPassword)
        {
            byte[] b = Convert.FromBase64String(ToString(cryptedPassword));
            TripleDES des = CreateDES();
            ICryptoTransform ct = des.CreateDecryptor();
            byte[] output = ct.TransformFinalBlock(b, 0, b.Length);

            return Encoding.Unicode.GetString(output);
        }

        private static TripleDES CreateDES()
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            TripleDES des = new TripleDESCryptoServiceProvider();
            des.Key = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
            // A fixed IV one block long (8 bytes for the 64-bit TripleDES block), so Decrypt can
            // rebuild the exact transform Encrypt used.
            des.IV = new byte[des.BlockSize / 8];
            return des;
        }

        private static string ToHexString(string strValue)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < strValue.Length; i++)
                {
                    // Base64 characters lie between 0x2B and 0x7A, so "x" always gives exactly two
                    // digits, such as "51" for 'Q' and "3d" for '='; ToString relies on that pair
                    // width.
                    sb.Append(Convert.ToInt32(strValue[i]).ToString("x"));
                }
                return sb.ToString();
            }
            catch
            {
                return null;
            }
        }

        private static string ToString(string hexValue)
        {
            try
            {
                // Reads the text as two-digit hex pairs, the inverse of ToHexString: "51513d3d"
                // gives "QQ==". An odd length or a non-hex pair is caught below and yields null.
                if ((hexValue.Length % 2) != 0)
                {
                    throw new Exception("hexValue.Length % 2 must be 0.");
                }

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < (hexValue.Length / 2); i++)
                {
                    sb.Append((char)(Convert.ToUInt16(hexValue.Substring(i * 2, 2), 16)));
                }
                return sb.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
