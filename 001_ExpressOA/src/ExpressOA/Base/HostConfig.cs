/*
 * Wraps the current HttpContext and reads the signed-in user's claims. It also resolves the
 * department name once per instance through DepartmentDao and caches it in strDeptName. The UI
 * culture and client IP are read fresh on each access.
 */
using System.Globalization;
using System.Security.Claims;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;

namespace ExpressOA.Base
{
    /// <summary>
    /// 当前请求的宿主信息（登录用户、部门、语言、来源地址），页面以 _HostConfig 传给 CommonBuilder
    /// </summary>
    public class HostConfig
    {
        /// <summary>
        /// This stays null until DeptName is first read. After that it holds the looked-up name, or
        /// "" when no name was found.
        /// </summary>
        private string strDeptName;

        public HostConfig(HttpContext httpContext)
        {
            HttpContext = httpContext;
        }

        public HttpContext HttpContext { get; }

        /// <summary>
        /// 登录帐号（org_user.user_id，库中附件、日程的用户编号）
        /// </summary>
        public string UserId => HttpContext.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";

        /// <summary>
        /// 用户数字编号（org_user.id）
        /// </summary>
        public long LoginCode => long.TryParse(HttpContext.User.Identity?.Name, out long lngId) ? lngId : 0;

        public string UserName => HttpContext.User.FindFirstValue(ClaimTypes.GivenName) ?? "";

        public string DeptId => HttpContext.User.FindFirstValue("DeptCode") ?? "";

        public string DeptName
        {
            get
            {
                if (strDeptName == null)
                {
                    // A DeptCode claim that is missing or not numeric skips the query, so "" is
                    // cached.
                    DataTable dtbDept = int.TryParse(DeptId, out int intDeptId) ? DepartmentDao.SelectByDeptId(intDeptId) : null;
                    strDeptName = dtbDept != null && dtbDept.Rows.Count > 0 ? Convert.ToString(dtbDept.Rows[0]["dept_name"]) : "";
                }
                return strDeptName;
            }
        }

        public string Culture => CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// The address worked out by LoginManager is used when that service is registered.
        /// Otherwise the raw socket address is used, which can be null.
        /// </summary>
        public string IpAddress => HttpContext.RequestServices.GetService<LoginManager>()?.GetRealConnectIp(HttpContext) ?? HttpContext.Connection.RemoteIpAddress?.ToString();
    }
}
