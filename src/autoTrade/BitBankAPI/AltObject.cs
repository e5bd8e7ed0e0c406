/*
 * Shared helpers that append a line to a Shift_JIS text file, decrypt a Base64 AES string and
 * round down or count decimals.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace BitBankAPI
{
    /// <summary>
    /// 汎用処理
    /// </summary>
    public static class AltObject
    {
        /// <summary>
        /// テキストファイル追記(Shift_JIS)
        /// </summary>
        public static void txtFileOut(string path, string text)
        {
            // Every failure is swallowed, including a bad path, a locked file or an encoding that
            // cannot be resolved, so the line is lost and the caller never sees an error.
            try
            {
                System.IO.File.AppendAllText(path, text + Environment.NewLine, Encoding.GetEncoding("Shift_JIS"));
            }
            catch
            {

            }
        }

        /// <summary>
        /// 暗号化解除 AES-256-CBC(鍵 = SHA-256(key)、IV = MD5(key))
        /// </summary>
        public static string DecryptString(string base64, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // The 32-byte key and the 16-byte IV both come from the passphrase alone. A wrong
                // passphrase usually throws on the padding check, and input that is not Base64
                // throws FormatException.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(key));
                byte[] plain = aes.DecryptCbc(Convert.FromBase64String(base64), aes.IV, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// 指定桁数で切り捨て(decimal で計算)
        /// </summary>
        public static double ToRoundDown(double value, int digits)
        {
            // Decimal keeps the cut exact: value 3.34448 with digits 4 gives pow 10000, then
            // 33444.8, truncated to 33444, which gives 3.3444.
            decimal pow = (decimal)Math.Pow(10, digits);
            return (double)(Math.Truncate((decimal)value * pow) / pow);
        }

        /// <summary>
        /// 小数点以下の桁数
        /// </summary>
        public static int GetScale(string value)
        {
            int pos = value.IndexOf('.');
            // "1.50" gives 2 and "12" gives 0, and only '.' counts as the separator.
            return pos < 0 ? 0 : value.Length - pos - 1;
        }

        public static int GetScale(decimal value)
        {
            return GetScale(value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
