/*
 * Encrypts and decrypts cookie and signature values with ASP.NET Core data protection from the
 * current request's services. Purpose strings isolate keys: strings share one protector, while
 * numbers get one per crystal. A value protected under one crystal therefore does not unprotect
 * under another.
 */
using Microsoft.AspNetCore.DataProtection;

namespace ExpressOA.Common
{
    /// <summary>
    /// Cookie 与签名值的加密、解密（ASP.NET Core 数据保护）
    /// </summary>
    public static class MyCookie
    {
        private static IDataProtector Protector(string purpose)
        {
            // Needs a live request, because the provider comes from its RequestServices.
            return MyHttpContext.Current.RequestServices.GetRequiredService<IDataProtectionProvider>().CreateProtector("ExpressOA.Common.MyCookie" + purpose);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        public static string EncryptString(string value)
        {
            return Protector("").Protect(value ?? "");
        }

        /// <summary>
        /// 解密字符串，不能解密时为空
        /// </summary>
        public static string DecryptString(string cipher)
        {
            try
            {
                return string.IsNullOrEmpty(cipher) ? "" : Protector("").Unprotect(cipher);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return "";
            }
        }

        /// <summary>
        /// 解密数字：crystal 为密钥；未加密的数字即为其值，不能解密时为 0
        /// </summary>
        public static long DecryptNumber(string cipher, int crystal)
        {
            // Text that already parses as a number is returned unchanged without decryption.
            if (long.TryParse(cipher, out long number))
                return number;
            try
            {
                // Tampered or foreign ciphertext, or decrypted text that is not a number, yields
                // 0.
                return long.TryParse(Protector("." + crystal).Unprotect(cipher ?? ""), out number) ? number : 0;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return 0;
            }
        }

        /// <summary>
        /// 加密数字（0 至 digits - 1）：crystal 为密钥
        /// </summary>
        public static string EncryptNumber(long number, long digits, int crystal)
        {
            // Reduces modulo digits first; for example, 12345 with digits 1000 protects "345". A
            // negative number keeps a negative remainder.
            return Protector("." + crystal).Protect((number % digits).ToString());
        }

        /// <summary>
        /// 解密数字：不在 0 至 digits - 1 之内或不能解密时为 0
        /// </summary>
        public static long DecryptNumber(string cipher, long digits, int crystal)
        {
            long number = DecryptNumber(cipher, crystal);
            // For example, with digits 1000, 345 passes, while 1000 or -5 becomes 0.
            return number >= 0 && number < digits ? number : 0;
        }
    }
}
