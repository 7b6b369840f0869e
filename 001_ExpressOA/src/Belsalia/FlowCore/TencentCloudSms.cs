/*
 * Sends a verification code through Tencent Cloud SMS's SendSms action, signing each request with
 * TC3-HMAC-SHA256. Credentials, endpoint, region, app id, sign name and template id come from
 * SmsConfig:TencentCloud. SendSmsCode serializes the payload and derives a signing key from the
 * secret key through a chain of HMACs over date, service and "tc3_request". It signs a canonical
 * request covering only content-type and host, then sends synchronously. Success is read from the
 * first SendStatusSet entry's Code.
 */
using System.Security.Cryptography;
using System.Text;
using FlowCore;

namespace Belsalia.FlowCore
{
    public class TencentCloudSms
    {
        IConfiguration configuration;

        /// <summary>
        /// 设置来自应用配置 SmsConfig:TencentCloud
        /// </summary>
        public TencentCloudSms()
        {
            configuration = DbConfig.Configuration;
        }

        /// <summary>
        /// SMS Config Configuration 前缀
        /// </summary>
        public string SecretId
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:SecretId"] ?? "";
            }
        }

        public string SecretKey
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:SecretKey"] ?? "";
            }
        }

        public string Endpoint
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:Endpoint"] ?? "";
            }
        }

        public string Region
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:Region"] ?? "";
            }
        }

        public string SmsSdkAppId
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:SmsSdkAppId"] ?? "";
            }
        }

        public string SignName
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:SignName"] ?? "";
            }
        }

        public string TemplateId
        {
            get
            {
                return configuration?["SmsConfig:TencentCloud:TemplateId"] ?? "";
            }
        }

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="smsCode"></param>
        public SmsResponse SendSmsCode(string areaCode, string phoneNumber, string smsCode)
        {
            // 云 API 3.0 的 SendSms 接口，签名方法 TC3-HMAC-SHA256
            Uri endpoint = new Uri(Endpoint.Contains("://") ? Endpoint : "https://" + Endpoint);
            // The serialized string is hashed into the signature and sent unchanged as the body.
            // Any leading '+' on the area code is removed and then added back, so "+86" or "86"
            // with "13800000000" both give "+8613800000000".
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                PhoneNumberSet = new[] { "+" + areaCode.TrimStart('+') + phoneNumber },
                SmsSdkAppId,
                SignName,
                TemplateId,
                TemplateParamSet = new[] { smsCode }
            });
            // One timestamp feeds both the X-TC-Timestamp header and the credential date, so the
            // two cannot disagree.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // FromUnixTimeSeconds has a zero offset, so this is the UTC date the service expects
            // in the credential scope.
            string date = DateTimeOffset.FromUnixTimeSeconds(timestamp).ToString("yyyy-MM-dd");
            string contentType = "application/json; charset=utf-8";
            // Layout: method, path "/", empty query string, canonical headers each ending in a
            // newline, a blank line, the signed header list and the payload hash. Authority
            // includes the port whenever it is not the scheme's default.
            string canonicalRequest = "POST\n/\n\ncontent-type:" + contentType + "\nhost:" + endpoint.Authority + "\n\ncontent-type;host\n" + Sha256Hex(payload);
            string credentialScope = date + "/sms/tc3_request";
            string stringToSign = "TC3-HMAC-SHA256\n" + timestamp + "\n" + credentialScope + "\n" + Sha256Hex(canonicalRequest);
            // Key chain: HMAC over the date keyed by "TC3"+SecretKey, then over "sms", then over
            // "tc3_request".
            byte[] secretSigning = HmacSha256(HmacSha256(HmacSha256(Encoding.UTF8.GetBytes("TC3" + SecretKey), date), "sms"), "tc3_request");
            // The signature must be lowercase hex, matching the hashes in the canonical request.
            string signature = Convert.ToHexString(HmacSha256(secretSigning, stringToSign)).ToLowerInvariant();

            using (HttpClient httpClient = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint);
                request.Headers.TryAddWithoutValidation("Authorization", "TC3-HMAC-SHA256 Credential=" + SecretId + "/" + credentialScope + ", SignedHeaders=content-type;host, Signature=" + signature);
                request.Headers.Add("X-TC-Action", "SendSms");
                request.Headers.Add("X-TC-Version", "2021-01-11");
                request.Headers.Add("X-TC-Timestamp", timestamp.ToString());
                request.Headers.Add("X-TC-Region", Region);
                request.Content = new StringContent(payload, Encoding.UTF8);
                // StringContent would send "text/plain; charset=utf-8", so the header is replaced
                // with the exact content type that was signed.
                request.Content.Headers.Remove("Content-Type");
                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                // Blocking send; network failures are not caught and propagate to the caller.
                HttpResponseMessage response = httpClient.Send(request);
                string responseMessage = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                // 每个号码的发送状态 Code 为 "Ok" 才算发出
                Newtonsoft.Json.Linq.JToken status = Newtonsoft.Json.Linq.JObject.Parse(responseMessage).SelectToken("Response.SendStatusSet[0].Code");
                // A reply without a first SendStatusSet entry, such as an error response, gives a
                // null token and IsSent false; a body that is not JSON makes the parse above
                // throw.
                return new SmsResponse() { IsSent = status != null && (string)status == "Ok", ErrorMessage = responseMessage };
            }
        }

        /// <summary>
        /// Lowercase hex of the SHA-256 of the UTF-8 bytes, as the canonical request and string to
        /// sign require.
        /// </summary>
        private static string Sha256Hex(string data)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data))).ToLowerInvariant();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of data with the given key; each step of the signing-key chain
        /// feeds its output in as the next key.
        /// </summary>
        private static byte[] HmacSha256(byte[] key, string data)
        {
            return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));
        }
    }
}
