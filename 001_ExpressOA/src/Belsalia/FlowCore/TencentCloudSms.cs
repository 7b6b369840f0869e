namespace Belsalia.FlowCore
{
    public class TencentCloudSms
    {
        IConfiguration configuration;

        /// <summary>
        /// The configuration field is left unset, so the settings below are the only values used.
        /// </summary>
        public TencentCloudSms()
        {

        }

        /// <summary>
        /// SMS Config Configuration 前缀
        /// </summary>
        public string SecretId
        {
            get
            {
                return "";
            }
        }

        public string SecretKey
        {
            get
            {
                return "";
            }
        }

        public string Endpoint
        {
            get
            {
                return "";
            }
        }

        public string Region
        {
            get
            {
                return "";
            }
        }

        public string SmsSdkAppId
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Signature name and template id together choose the registered message text.
        /// </summary>
        public string SignName
        {
            get
            {
                return "";
            }
        }

        public string TemplateId
        {
            get
            {
                return "";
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
            // Always reports not sent, whatever the input.
            return new SmsResponse() { IsSent = false };
        }
    }
}
