/*
 * Sends a verification code through the 5Connect make-call endpoint. Service URL, key and secret
 * come from the SmsConfig:5Connect configuration section. SendSmsCodeAsync builds the JSON body as
 * a string and signs it in two stages: the SHA-512 Base64 of the signing string is appended to it,
 * and that is HMAC-SHA512 keyed by the secret. It posts the body with key, nonce, timestamp and
 * signature headers. SmsResponse reports IsSent only for HTTP 200 and carries the raw response
 * body in ErrorMessage either way.
 */
using System.Net;
using FlowCore;

namespace Belsalia.FlowCore
{
    /// <summary>
    /// 5Connect 二步验证短信发送SDK
    /// </summary>
    /// <see cref="https://api.5connect.io/redoc/seven-api#tag/%E4%BA%8C%E6%AD%A5%E9%AA%8C%E8%AF%81"/>
    public class ConnectSmsAPI
    {
        IConfiguration configuration;

        public ConnectSmsAPI()
        {
            // Configuration is captured once per instance; the properties below use ?. so a null
            // configuration yields empty strings instead of throwing.
            configuration = DbConfig.Configuration;
        }

        /// <summary>
        /// SMS Config Configuration 前缀
        /// </summary>
        string ServiceURL
        {
            get
            {
                return configuration?["SmsConfig:5Connect:ServiceURL"] ?? "";
            }
        }

        string ApiKey
        {
            get
            {
                return configuration?["SmsConfig:5Connect:ApiKey"] ?? "";
            }
        }

        string ApiSecret
        {
            get
            {
                return configuration?["SmsConfig:5Connect:ApiSecret"] ?? "";
            }
        }

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="prefixCode">国家短信前缀</param>
        /// <param name="phoneNumber">目标手机号码</param>
        /// <param name="smsCode">验证码数字</param>
        /// <returns></returns>
        public async Task<SmsResponse> SendSmsCodeAsync(string prefixCode, string phoneNumber, string smsCode)
        {
            // 计算唯一请求的随机数
            var nonce = Guid.NewGuid().ToString().Replace("-", "");
            // 计算唯一请求的时间戳
            var timestamp = DateTimeToUnixTimestamp(DateTimeOffset.Now);
            // Condition: https://api.5connect.io/redoc/voice-api/make-call
            var requestUri = "/v1/make-call";

            //创建Json格式内容
            // C2.2 - Voice Call 接口附带已备案的 Template（标准化模板）
            // https://docs.5connect.io/zh/docs/deliver-services/voice-call/tfn-template-apply
            var prefixPhone = new Dictionary<string, string>()
            {
                { "verification_code", smsCode },  // 验证码
            };
            // This exact string is both hashed into the signature and sent as the body, so any
            // edit to spacing or field order must keep the two identical. Example: prefix 86,
            // phone 13800000000 and code 1234 give { "prefix_code": "86", "phone_number":
            // "13800000000", "text_message": "", "prefixed_param": { "verification_code": "1234" }
            // }.
            var content = "{ \"prefix_code\": \"" + prefixCode + "\", \"phone_number\": \"" + phoneNumber + "\", \"text_message\": \"\", \"prefixed_param\": { " + String.Join(",", prefixPhone.Select(a => "\"" + a.Key + "\": \"" + a.Value + "\"")) + " } }";


            //根据 com.connect.signature.sign.HmacSignByJava 签名
            //第1步，根据参数，拼接待签名字符串
            var str1 = $"{ApiSecret}{timestamp}{nonce}{requestUri}{ApiKey}{content}";

            //注意：必须先计算str1的Sha512 Base64字符串，再拼接到原内容上。
            var str2 = $"{ApiSecret}{timestamp}{nonce}{requestUri}{ApiKey}{content}{Sha512Hash(str1)}";

            //最后计算 二次签名内容
            var sign = HmacSha512(ApiSecret, str2);


            //第3步，发送Http访问请求
            //创建HttpClient对象
            var request = (HttpWebRequest)HttpWebRequest.Create(CombineUri(ServiceURL, requestUri));
            // The HttpWebRequest is used only to hold the URI and headers; the send below copies
            // them onto an HttpRequestMessage.
            request.Method = "POST";
            request.Headers.Add("Api-Key", ApiKey);
            request.Headers.Add("Api-Nonce", nonce);
            // The timestamp is milliseconds since the Unix epoch and must be the same value that
            // went into the signing string.
            request.Headers.Add("Api-Timestamp", timestamp.ToString());
            request.Headers.Add("Api-Sign", sign);
            request.Headers.Add("Accept", "application/json");
            // The body's content type actually comes from the StringContent created below.
            request.ContentType = "application/json";

            string responseMessage;
            int iResponseCode;
            //发送URL请求,并读取返回结果
            using (var httpClient = new HttpClient())
            {
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, request.RequestUri);
                // TryAddWithoutValidation skips any header it cannot place on the request headers
                // instead of throwing.
                foreach (string key in request.Headers.AllKeys)
                    httpRequest.Headers.TryAddWithoutValidation(key, request.Headers[key]);
                httpRequest.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
                // Network or DNS failures are not caught here and surface as exceptions to the
                // caller.
                var result = await httpClient.SendAsync(httpRequest);
                iResponseCode = (int)result.StatusCode;
                responseMessage = await result.Content.ReadAsStringAsync();
            }
            // Only a status of exactly 200 counts as sent; any other code, including other 2xx
            // codes, reports failure, with the response body as the reason.
            return new SmsResponse()
            {
                IsSent = iResponseCode == 200,
                ErrorMessage = responseMessage
            };
        }

        /// <summary>
        /// Both key and message are ASCII-encoded, so any non-ASCII character becomes '?' before
        /// hashing, unlike the UTF-8 used by Sha512Hash.
        /// </summary>
        public string HmacSha512(string apiSecret, string rawData)
        {
            var encoding = new System.Text.ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(apiSecret);
            byte[] messageBytes = encoding.GetBytes(rawData);
            using (var hmacsha512 = new System.Security.Cryptography.HMACSHA512(keyByte))
            {
                byte[] hashmessage = hmacsha512.ComputeHash(messageBytes);
                // Returns a literal backslash-x followed by 128 uppercase hex digits for the
                // 64-byte digest.
                return "\\x" + BitConverter.ToString(hashmessage).Replace("-", "");
            }
        }

        public string Sha512Hash(string rawData)
        {
            System.Security.Cryptography.HashAlgorithm sha512 = new System.Security.Cryptography.SHA512Managed();
            byte[] bytHash = sha512.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));
            // A 64-byte SHA-512 digest always encodes to 88 Base64 characters.
            return Convert.ToBase64String(bytHash);
        }

        /// <summary>
        /// 生成当前时间戳的毫秒数 https://en.wikipedia.org/wiki/Unix_time
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public long? DateTimeToUnixTimestamp(DateTimeOffset? dateTime)
        {
            // Divides the tick difference from 1970-01-01 UTC by 10,000 ticks per millisecond. For
            // example, one second after the epoch is 10,000,000 ticks, giving 1000. A null input
            // gives null.
            return dateTime == null ? null : (dateTime.Value.UtcDateTime.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public string CombineUri(string baseUri, string relativeUri)
        {
            return baseUri.TrimEnd('/') + '/' + relativeUri.TrimStart('/');
        }
    }

    /// <summary>
    /// Mirrors the request JSON fields named in each property's comment.
    /// </summary>
    public class SmsRequest
    {
        /// <summary>
        /// prefix_code: string 必须
        /// 手机国家码/前缀，必须带上前缀
        /// </summary>
        public string PrefixCode { get; set; }

        /// <summary>
        /// phone_number: string 必须
        /// 手机号，数字
        /// 注意：去除区号，保留完整的信息（例如01123456789格式美国的手机号）
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// prefixed_param.verification_code: string  必须
        /// 验证码，数字
        /// </summary>
        public string VerificationCode { get; set; }

        /// <summary>
        /// text_message: string  必须
        /// 短信的内容
        /// </summary>
        public string TextMessage { get; set; }
    }

    /// <summary>
    /// Result type returned by both SMS senders and by SmsService.
    /// </summary>
    public class SmsResponse
    {
        /// <summary>
        /// 短信是否成功发出
        /// </summary>
        public bool IsSent { get; set; }

        /// <summary>
        /// 短信发出失败的原因
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
