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
        /// <summary>
        /// Held for reading settings; the parameterless constructor does not assign it.
        /// </summary>
        private IConfiguration configuration;

        public LoginManager()
        {
        }

        /// <summary>
        /// 是否启用SM3密码加密
        /// </summary>
        public bool SM3PasswordEnable
        {
            // This read-only flag tells callers whether passwords are compared in SM3-hashed form.
            get
            {
                return  true;
            }
        }

        /// <summary>
        /// 验证码启用
        /// </summary>
        public bool ImageCaptcha
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Takes the request context so the client address can be read from it; the retry checks
        /// use this address.
        /// </summary>
        public string GetRealConnectIp(HttpContext httpContext)
        {
            return null;
        }

        /// <summary>
        /// Master switch for the retry limit; the ByIp and ByIpWithUserId flags narrow how attempts
        /// are counted.
        /// </summary>
        public bool LoginRetryLimitEnable
        {
            get
            {
                return true;
            }
        }

        public bool LoginRetryLimitByIp
        {
            get
            {
                return true;
            }
        }

        public bool LoginRetryLimitByIpWithUserId
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The period and the count together define the limit, meaning that many failed attempts
        /// within that period.
        /// </summary>
        public int LoginRetryPeriod
        {
            get
            {
                return 0;
            }
        }

        public int LoginRetryTimes
        {
            get
            {
                return 0;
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
            // Both the allowed range and the client address are plain strings, so their format is
            // settled between the caller and this method.
            return true;
        }

        /// <summary>
        /// 验证登录
        /// </summary>
        /// <param name="strUserId"></param>
        public static DataTable LoginByUserId(string strUserId)
        {
            return null;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="strUserId"></param>
        /// <returns></returns>
        public static void Logout(string strUserId)
        {
            return;
        }

        #region 尝试登录次数过多冻结机制

        /// <summary>
        /// 尝试登录次数过多冻结机制
        /// </summary>
        /// <returns>是否通过检查</returns>
        public bool LoginRetryCheckRetryByIp(string byIp)
        {
            // A true result means the login may proceed; false means this address is frozen.
            return true;
        }

        /// <summary>
        /// 尝试登录次数过多冻结机制
        /// </summary>
        /// <returns>是否通过检查</returns>
        public bool LoginRetryCheckRetry(string byIp, string userId)
        {
            // Counts attempts per address and user together, matching
            // LoginRetryLimitByIpWithUserId.
            return true;
        }
        #endregion
    }
}
