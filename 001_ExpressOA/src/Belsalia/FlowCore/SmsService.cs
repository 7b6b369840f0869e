/*
 * Picks the SMS provider from configuration and forwards a verification code. SendCodeAsync first
 * checks Enabled, then matches SmsSender against "5Connect" or "TencentCloud", passing the
 * configured PrefixCode along with the caller's number and code. A disabled service or unknown
 * sender returns an SmsResponse with IsSent false and a reason. Provider results, and any
 * exceptions they raise, pass through unchanged.
 */
using FlowCore;

namespace Belsalia.FlowCore
{
    /// <summary>
    /// <see cref="https://api.5connect.io/redoc/seven-api#tag/%E4%BA%8C%E6%AD%A5%E9%AA%8C%E8%AF%81">参考文档</see>
    /// </summary>
    public class SmsService
    {
        IConfiguration configuration;

        /// <summary>
        /// 设置来自应用配置 SmsConfig
        /// </summary>
        public SmsService()
        {
            // Captured once per instance from DbConfig; every property tolerates a null
            // configuration.
            configuration = DbConfig.Configuration;
        }

        /// <summary>
        /// 是否开启短信发送
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Only the exact text "false", in any case, disables sending; a missing key, "0"
                // or "no" all leave it enabled.
                return !string.Equals(configuration?["SmsConfig:Enabled"], "false", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 短信发送服务商
        /// </summary>
        public string SmsSender
        {
            get
            {
                // A missing setting yields an empty string, which matches no case below and ends
                // in the unknown-sender response.
                return configuration?["SmsConfig:SmsSender"] ?? "";
            }
        }

        public string PrefixCode
        {
            get
            {
                // The same prefix is applied to every number, so callers pass the phone number
                // without its country code.
                return configuration?["SmsConfig:PrefixCode"] ?? "";
            }
        }

        public string PhoneNumberLength
        {
            get
            {
                // Constant empty string, independent of configuration.
                return "";
            }
        }

        /// <summary>
        /// 不检测号码长度格式的前缀
        /// 
        /// 由于 沙特阿拉伯 的正常前缀 9665..... 会匹配印度的+91 的格式。
        /// 所以存在 沙特阿拉伯 +9665..... 的号码 匹配到了 印度的手机号格式
        /// 
        /// 换成 (.*) 之后，如果 沙特阿拉伯 选择了Excel原本提供的+9665的order_code 那么就能被匹配出来了。
        /// </summary>
        public string OriginalPhoneNumberLength
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// IP 频率限制秒数
        /// </summary>
        public int IpRateLimitingPeriod
        {
            get
            {
                // Constant zero, independent of configuration.
                return 0;
            }
        }

        /// <summary>
        /// IP 频率限制次数
        /// </summary>
        public int IpRateLimitingTimes
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="phoneNumber">目标手机号码</param>
        /// <param name="smsCode">验证码</param>
        /// <returns></returns>
        public async Task<SmsResponse> SendCodeAsync(string phoneNumber, string smsCode)
        {
            // 按 SmsSender 选择服务商；未开启或未知服务商时不发送
            if (!Enabled)
            {
                return new SmsResponse() { IsSent = false, ErrorMessage = "SMS is not enabled" };
            }
            // The comparison is ordinal and case-sensitive, so "5connect" falls through to the
            // unknown-sender response.
            switch (SmsSender)
            {
                case "5Connect":
                    return await new ConnectSmsAPI().SendSmsCodeAsync(PrefixCode, phoneNumber, smsCode);
                case "TencentCloud":
                    // The Tencent Cloud call is synchronous and blocks the calling thread inside
                    // this async method.
                    return new TencentCloudSms().SendSmsCode(PrefixCode, phoneNumber, smsCode);
            }
            // When SmsSender is unset, the message ends right after the colon.
            return new SmsResponse() { IsSent = false, ErrorMessage = "Unknown SMS sender: " + SmsSender };
        }
    }
}
