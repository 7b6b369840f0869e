/*
 * Resolves print service settings. For each one it uses the system parameter saved through
 * SysParaDao first, then the PrintService configuration section, then an empty string. Every
 * property reads these again on each access, so a Save is seen on the next read. The scheme, host
 * and port properties parse ServiceURL with Uri and throw if it is empty or not absolute.
 * ApiValidSeconds and the status path come only from configuration, with defaults of 300 and
 * /authadmin/api/status.
 */
using Brasator.FlowCore.Data;

namespace Brasator.Print
{
    /// <summary>
    /// 打印服务的设置：页面 flow/config/option/print_service 保存的值（系统参数 PrintService*），
    /// 未保存时取 appsettings.json 的 PrintService 节
    /// </summary>
    public static class PrintServiceInfo
    {
        /// <summary>
        /// 系统参数名
        /// </summary>
        public const string ParaEnable = "PrintServiceEnable", ParaServiceURL = "PrintServiceURL", ParaAccessKey = "PrintServiceAccessKey", ParaSecretKey = "PrintServiceSecretKey";

        private static string Setting(string paraName, string key)
        {
            // Only a null from GetPara falls through to configuration. A saved empty string wins:
            // ServiceURL saved as "" returns "" even when PrintService:ServiceURL is set.
            return SysParaDao.GetPara(paraName) ?? global::FlowCore.DbConfig.Configuration?["PrintService:" + key] ?? "";
        }

        /// <summary>
        /// 是否启用打印服务（"1" 启用）
        /// </summary>
        public static string Enable => Setting(ParaEnable, "Enable");

        /// <summary>
        /// 打印服务地址，如 http://127.0.0.1:4590
        /// </summary>
        public static string ServiceURL => Setting(ParaServiceURL, "ServiceURL");

        /// <summary>
        /// 访问密钥（请求中的 ApiKey）
        /// </summary>
        public static string AccessKey => Setting(ParaAccessKey, "AccessKey");

        /// <summary>
        /// 签名密钥（HMAC-SHA512 的密钥）
        /// </summary>
        public static string SecretKey => Setting(ParaSecretKey, "SecretKey");

        /// <summary>
        /// 请求的有效秒数
        /// </summary>
        public static int ApiValidSeconds => int.TryParse(global::FlowCore.DbConfig.Configuration?["PrintService:ApiValidSeconds"], out int seconds) ? seconds : 300;

        /// <summary>
        /// 服务地址的协议（http/https）
        /// </summary>
        public static string _prefix => new Uri(ServiceURL).Scheme;

        /// <summary>
        /// 服务地址的主机
        /// </summary>
        public static string _host => new Uri(ServiceURL).Host;

        /// <summary>
        /// 服务地址的端口
        /// </summary>
        public static string _proxyPort => new Uri(ServiceURL).Port.ToString();

        /// <summary>
        /// 状态查询路径
        /// </summary>
        public static string _apiStatus => global::FlowCore.DbConfig.Configuration?["PrintService:StatusPath"] ?? "/authadmin/api/status";

        /// <summary>
        /// 保存打印服务设置
        /// </summary>
        public static void Save(string enable, string serviceURL, string accessKey, string secretKey)
        {
            // Any input other than "1", null included, is stored as "0".
            SysParaDao.SetPara(ParaEnable, enable == "1" ? "1" : "0");
            // Values are trimmed and null is stored as an empty string, which Setting then prefers
            // over configuration.
            SysParaDao.SetPara(ParaServiceURL, serviceURL?.Trim() ?? "");
            SysParaDao.SetPara(ParaAccessKey, accessKey?.Trim() ?? "");
            SysParaDao.SetPara(ParaSecretKey, secretKey?.Trim() ?? "");
        }
    }
}
