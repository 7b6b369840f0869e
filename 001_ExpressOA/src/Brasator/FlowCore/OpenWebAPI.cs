using Microsoft.Extensions.Configuration;
using System;
using System.Security.Cryptography;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;


namespace Brasator.FlowCore
{
    /// <summary>
    /// Every member here returns a fixed value; none reads configuration, the request or any stored
    /// key.
    /// </summary>
    public class OpenWebAPI
    {
        private IConfiguration configuration;

        public OpenWebAPI()
        {
            // The configuration field stays null, so any member that later reads it must handle
            // null.
            this.configuration = null;
        }

        public Boolean V1Enable
        {
            get
            {
                // Both API versions always report enabled and force-closed at once, so callers
                // choosing by either flag get true for both.
                return true;
            }
        }

        public Boolean V1ForceClose
        {
            get
            {
                return true;
            }
        }

        public string V1ApiKey
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Every caller is treated as local, whatever address the context carries.
        /// </summary>
        public bool IsLocalAccess(Microsoft.AspNetCore.Http.HttpContext context)
        {
            return true;
        }

        public Boolean V2Enable
        {
            get
            {
                return true;
            }
        }

        public Boolean V2ForceClose
        {
            get
            {
                return true;
            }
        }

        public string V2ApiKey
        {
            get
            {
                return null;
            }
        }

        public string V2ApiSecret
        {
            get
            {
                return null;
            }
        }

        public string AllowIPAddressRange
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Every address passes, so the null range never narrows access.
        /// </summary>
        public Boolean CheckIPAddressRange(string realConnectIp)
        {
            return true;
        }

        /// <summary>
        /// Always succeeds and leaves error untouched, so callers should not expect a message on
        /// success.
        /// </summary>
        public bool ValidateRequest(HttpContext context, ref string error)
        {
            return true;
        }

        /// <summary>
        /// Returns null whatever the arguments, including the 30-minute default expiry; callers
        /// building links must handle null.
        /// </summary>
        public string PreSignedDownload(string attachId, string fileName, int expireMinutes = 30)
        {
            return null;
        }

        public string PreSignedPreview(string attachId, string fileName, int expireMinutes = 30)
        {
            return null;
        }
        /// <summary>
        /// Always returns the default DateTimeOffset, zero ticks at offset zero, ignoring the
        /// timestamp.
        /// </summary>
        public DateTimeOffset UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return new DateTimeOffset();
        }
        /// <summary>
        /// Always 0 for any input, so a round trip through these converters does not restore the
        /// value.
        /// </summary>
        public long DateTimeToUnixTimestamp(DateTimeOffset dateTime)
        {
            return 0;
        }
        public string CombineUri(string baseUri, string relativeUri)
        {
            return null;
        }
        /// <summary>
        /// The HMAC and hash helpers return null, so comparing two results yields equal nulls.
        /// </summary>
        public string HmacSha256(string secretKey, string rawData)
        {
            return null;
        }
        public string HmacSha512(string secretKey, string rawData)
        {
            return null;
        }
        public string Sha512Hash(string rawData)
        {
            return null;
        }

        public string HomeJs
        {
            get
            {
                return null;
            }
        }

        public string FlowGetJs
        {
            get
            {
                return null;
            }
        }

        public string FlowGetMobileJs
        {
            get
            {
                return null;
            }
        }
    }
}
