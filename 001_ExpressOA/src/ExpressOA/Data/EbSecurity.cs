/*
 * Builds the current request's user, organisation name, monitor mail sender and location id when
 * constructed, from the request's claims, the first row of SysOrgDao.SelectAll and the
 * smtp_monitoremail site setting. The three results are exposed as read-only properties, so each
 * new instance queries the org table again.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;

namespace ExpressOA.Data
{
    /// <summary>
    /// 当前用户、单位与地点
    /// </summary>
    public class EbSecurity
    {
        public EbSecurity(HttpContext httpContext)
        {
            // The identity name must be a numeric org_user id; a missing or non-numeric name gives
            // 0, and a missing GivenName claim gives an empty name.
            User = new EbUser { iD = long.TryParse(httpContext.User.Identity?.Name, out long lngId) ? lngId : 0, strName = httpContext.User.FindFirstValue(ClaimTypes.GivenName) ?? "" };
            DataTable dtbOrg = SysOrgDao.SelectAll();
            CompanyInfo = new EbCompanyInfo
            {
                strName = dtbOrg.Rows.Count > 0 ? Convert.ToString(dtbOrg.Rows[0]["name"]) : "",
                monitorSMTPemail = CoreBusiness.GetSiteSetting("smtp_monitoremail", "")
            };
            // The company name and the location both come only from the first org row; with no
            // rows the name is empty and the location id falls back to "1".
            LocationInfo = new EbLocationInfo { strLocId = dtbOrg.Rows.Count > 0 ? Convert.ToString(dtbOrg.Rows[0]["org_id"]) : "1" };
        }

        public EbUser User { get; }

        public EbCompanyInfo CompanyInfo { get; }

        public EbLocationInfo LocationInfo { get; }

        public class EbUser
        {
            /// <summary>
            /// org_user.id
            /// </summary>
            public long iD { get; set; }

            public string strName { get; set; }
        }

        public class EbCompanyInfo
        {
            public string strName { get; set; }

            /// <summary>
            /// 监控邮件的发件地址（站点设置 smtp_monitoremail）
            /// </summary>
            public string monitorSMTPemail { get; set; }
        }

        public class EbLocationInfo
        {
            /// <summary>
            /// 地点编号（单位 org_sys_org.org_id，视图 eb_location）
            /// </summary>
            public string strLocId { get; set; }
        }
    }
}
