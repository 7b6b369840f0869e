/*
 * Supplies fixed answers for login captcha settings and checks. Every enable flag and both verify
 * methods return true, and each site key, secret key and language code returns null. No result
 * depends on the host name, culture or token passed in, and the constructor does no setup, so
 * callers may use any instance right after creation.
 */
using System.Web;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;

namespace Brasator.FlowCore
{
    public class LoginCaptcha
    {
        private IConfiguration configuration;

        public LoginCaptcha()
        {
            return;
        }

        public bool SM3PasswordEnable
        {
            get
            {
                return true;
            }
        }

        public bool ImageCaptcha
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// hostName is not read, so every host gets true.
        /// </summary>
        public bool hCaptchaEnable(string hostName)
        {
            return true;
        }

        public string hCaptchaSiteKey
        {
            get
            {
                return null;
            }
        }

        public string hCaptchaSecretKey
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Static, so callers need no instance; it returns null for every culture string, empty or
        /// not.
        /// </summary>
        public static string hCaptchaLanguageCode(string currentCulture)
        {
            return null;
        }

        /// <summary>
        /// Returns true for any token, including null or empty.
        /// </summary>
        public bool hCaptchaVerify(string hCaptchaCode)
        {
            return true;
        }

        public bool TurnstileEnable(string hostName)
        {
            return true;
        }

        public string TurnstileSiteKey
        {
            get
            {
                return null;
            }
        }

        public string TurnstileSecretKey
        {
            get
            {
                return null;
            }
        }

        public static string TurnstileLanguageCode(string currentCulture)
        {
            return null;
        }

        public bool TurnstileVerify(string cfCaptcha)
        {
            return true;
        }

    }
}
