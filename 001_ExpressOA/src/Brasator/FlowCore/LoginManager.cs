/*
 * Reads login policy from the LoginManager configuration section and answers login-time questions:
 * whether a client IP is allowed, whether SM3 password encryption and the image captcha are on,
 * and whether retry limits block an attempt. Retry settings and checks are delegated to a
 * LoginRetryLimit built from the LoginRetryLimit subsection. Instance members need the
 * IConfiguration constructor, because the parameterless one leaves both fields null. The static
 * helpers resolve the client IP, match it against an allow list, look users up through UserDao and
 * log logouts through SysLogger.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using System.Data;

namespace Brasator.FlowCore
{
    /// <summary>
    ///LoginManager 的摘要说明
    /// </summary>
    public class LoginManager
    {
        private IConfiguration configuration;

        /// <summary>
        /// 登录失败次数限制（设置 LoginManager:LoginRetryLimit）
        /// </summary>
        private LoginRetryLimit loginRetryLimit;

        public LoginManager()
        {
        }

        /// <summary>
        /// 由设置节 LoginManager 读取各开关与数值
        /// </summary>
        public LoginManager(IConfiguration configuration)
        {
            // Every later read depends on this: configuration keeps only the LoginManager section,
            // so keys such as AllowIPAddressRange are looked up inside it.
            this.configuration = configuration.GetSection("LoginManager");
            loginRetryLimit = new LoginRetryLimit(this.configuration.GetSection("LoginRetryLimit"));
        }

        /// <summary>
        /// 允许登入的IP范围（空为不限）
        /// </summary>
        public string AllowIPAddressRange
        {
            get
            {
                // A missing key yields null, which CheckIPAddressRange treats as no restriction.
                return configuration["AllowIPAddressRange"];
            }
        }

        /// <summary>
        /// 是否启用SM3密码加密
        /// </summary>
        public bool SM3PasswordEnable
        {
            get
            {
                // Defaults to true when the key is absent; ImageCaptcha follows the same rule.
                return configuration.GetValue("SM3PasswordEnable", true);
            }
        }

        /// <summary>
        /// 验证码启用
        /// </summary>
        public bool ImageCaptcha
        {
            get
            {
                return configuration.GetValue("ImageCaptcha", true);
            }
        }

        public string GetRealConnectIp(HttpContext httpContext)
        {
            string forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].ToString();
            if (!string.IsNullOrWhiteSpace(forwardedFor))
            {
                return forwardedFor.Split(',')[0].Trim();
            }
            // Without the header, falls back to the connection's remote address, or to an empty
            // string when none is known.
            return httpContext.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
        }

        public bool LoginRetryLimitEnable
        {
            get
            {
                return loginRetryLimit.Enable;
            }
        }

        public bool LoginRetryLimitByIp
        {
            get
            {
                return loginRetryLimit.LimitByIp;
            }
        }

        public bool LoginRetryLimitByIpWithUserId
        {
            get
            {
                return loginRetryLimit.LimitByIpWithUserId;
            }
        }

        public int LoginRetryPeriod
        {
            get
            {
                return loginRetryLimit.Period;
            }
        }

        public int LoginRetryTimes
        {
            get
            {
                return loginRetryLimit.Times;
            }
        }

        /// <summary>
        /// 检查用户编号是否在用户权限清单中
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool CheckUserId(string userId)
        {
            return true;
        }

        public static bool CheckFunc(string funcCode)
        {
            return true;
        }

        /// <summary>
        /// 判断请求客户端ip是否地址范围内
        /// </summary>
        /// <param name="allowIPAddressRange">允许登入的IP范围</param>
        /// <param name="realConnectIp">真实客户端ip</param>
        /// <returns></returns>
        public static bool CheckIPAddressRange(string allowIPAddressRange, string realConnectIp)
        {
            // 范围以半角逗号、分号或换行分隔，每项为单个IP、"起始IP-结束IP"或 CIDR（如 10.0.0.0/8）；空为不限
            if (string.IsNullOrWhiteSpace(allowIPAddressRange))
            {
                return true;
            }
            // An empty or unparseable client IP never matches a non-empty list.
            if (!System.Net.IPAddress.TryParse(realConnectIp, out System.Net.IPAddress ip))
            {
                return false;
            }
            foreach (string item in allowIPAddressRange.Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] range = item.Split('-', StringSplitOptions.TrimEntries);
                if (range.Length == 2)
                {
                    // The address-family test runs first, so CompareIp only ever sees byte arrays
                    // of equal length. Both bounds are inclusive.
                    if (System.Net.IPAddress.TryParse(range[0], out System.Net.IPAddress from) && System.Net.IPAddress.TryParse(range[1], out System.Net.IPAddress to)
                        && from.AddressFamily == ip.AddressFamily && CompareIp(ip, from) >= 0 && CompareIp(ip, to) <= 0)
                    {
                        return true;
                    }
                }
                else if (item.Contains('/'))
                {
                    // IPNetwork.TryParse accepts CIDR text. A malformed entry is skipped rather
                    // than failing the whole list.
                    if (System.Net.IPNetwork.TryParse(item, out System.Net.IPNetwork network) && network.Contains(ip))
                    {
                        return true;
                    }
                }
                else if (System.Net.IPAddress.TryParse(item, out System.Net.IPAddress single) && single.Equals(ip))
                {
                    return true;
                }
            }
            // Reached when no entry matched; entries that fail to parse count as non-matching.
            return false;
        }

        /// <summary>
        /// 验证登录
        /// </summary>
        /// <param name="strUserId"></param>
        public static DataTable LoginByUserId(string strUserId)
        {
            // Passes the id straight to UserDao.SelectByUserId and returns its table.
            return Brasator.FlowCore.Data.UserDao.SelectByUserId(strUserId);
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="strUserId"></param>
        /// <returns></returns>
        public static void Logout(string strUserId)
        {
            // 记入系统日志，类型 L 为退出
            SysLogger.Log(strUserId, "L", "Logout");
        }

        #region 尝试登录次数过多冻结机制

        /// <summary>
        /// 尝试登录次数过多冻结机制
        /// </summary>
        /// <returns>是否通过检查</returns>
        public bool LoginRetryCheckRetryByIp(string byIp)
        {
            return loginRetryLimit.CheckRetryByIp(byIp);
        }

        /// <summary>
        /// 尝试登录次数过多冻结机制
        /// </summary>
        /// <returns>是否通过检查</returns>
        public bool LoginRetryCheckRetry(string byIp, string userId)
        {
            return loginRetryLimit.CheckRetry(byIp, userId);
        }

        /// <summary>
        /// 记录一次失败的登录
        /// </summary>
        public void LoginRetryAdd(string byIp, string userId)
        {
            loginRetryLimit.AddRetry(byIp, userId);
        }

        /// <summary>
        /// 比较同一地址族的两个IP
        /// </summary>
        private static int CompareIp(System.Net.IPAddress a, System.Net.IPAddress b)
        {
            byte[] x = a.GetAddressBytes();
            byte[] y = b.GetAddressBytes();
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return x[i].CompareTo(y[i]);
                }
            }
            return 0;
        }
        #endregion
    }
}
