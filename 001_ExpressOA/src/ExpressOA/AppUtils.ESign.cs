/*
 * Static helpers shared by the e-signature, upload and settings pages, mostly independent of one
 * another. Two of them go through Funs.DB: one reads the database clock and one sets the reflected
 * flag on org_flow_sign rows. The rest work only on strings, JSON and request headers.
 * GetUserAgent fills an AppUserAgent from the request headers. None of the helpers keep state
 * between calls, so they can be called in any order.
 */
using System.Globalization;
using System.Net;
using ExpressOA.Data;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;

namespace ExpressOA
{
    /// <summary>
    /// 电子签章、上传与设置页面的工具方法
    /// </summary>
    public static partial class AppUtils
    {
        public static string CreateGuid()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 选项（JSON）中某语言的名称：{"zh-CN": {"dept_name": "..."}} 或 {"dept_name": "..."}；不是 JSON 时为其文字
        /// </summary>
        public static string Locate(object options, string culture, string key)
        {
            // Null options become an empty string, so the parse below always gets a string.
            string strOptions = Convert.ToString(options) ?? string.Empty;
            JObject obj;
            try
            {
                obj = JToken.Parse(strOptions) as JObject;
            }
            catch (JsonReaderException)
            {
                // Text that is not JSON comes back unchanged; for example, a plain label is
                // returned as it is. JSON that parses but is not an object leaves obj null, and
                // the result is then an empty string.
                return strOptions;
            }
            // The culture section is tried first and the top-level key second. For
            // {"zh-CN":{"dept_name":"A"},"dept_name":"B"}, culture "en-US" gives "B" and "zh-CN"
            // gives "A". A null culture is looked up as "".
            JToken token = (obj?[culture ?? ""] as JObject)?[key] ?? obj?[key];
            return token == null ? string.Empty : token.ToString();
        }

        /// <summary>
        /// 密码是否够强：至少 8 位，含字母与数字
        /// </summary>
        public static bool CheckPasswordStrong(string password)
        {
            // A null password has length 0 and fails before Any is reached. "abcd1234" passes;
            // "abcdefgh" fails because it has no digit.
            return (password ?? "").Length >= 8 && password.Any(char.IsLetter) && password.Any(char.IsDigit);
        }

        /// <summary>
        /// 请求的设备：手机应用（设备类型头为 native）、手机浏览器
        /// </summary>
        public static AppUserAgent GetUserAgent(IHeaderDictionary headers)
        {
            string strUserAgent = headers[AppConst.REQUEST_USER_AGENT].ToString();
            // The device-type header is compared ignoring case, so "Native" also counts as the
            // mobile app.
            bool isNative = string.Equals(headers[AppConst.REQUEST_DEVICE_TYPE].ToString(), "native", StringComparison.OrdinalIgnoreCase);
            return new AppUserAgent
            {
                IsNative = isNative,
                IsMobile = isNative || new[] { "Mobile", "Android", "iPhone", "iPad" }.Any(item => strUserAgent.Contains(item, StringComparison.OrdinalIgnoreCase))
            };
        }

        public static string HtmlEncode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// 浏览器的类型（Edge、Chrome、Firefox、Safari，其余为 Other）
        /// </summary>
        public static string GetClientBrowserType(StringValues userAgent)
        {
            string strUserAgent = userAgent.ToString();
            // The order matters: an Edge User-Agent also contains "Chrome/" and "Safari/", and a
            // Chrome one contains "Safari/", so the most specific token is checked first. The
            // matching is case-sensitive.
            return strUserAgent.Contains("Edg/") ? "Edge" : strUserAgent.Contains("Chrome/") ? "Chrome" : strUserAgent.Contains("Firefox/") ? "Firefox"
                : strUserAgent.Contains("Safari/") ? "Safari" : "Other";
        }

        /// <summary>
        /// 数据库的当前时间
        /// </summary>
        public static DateTime GetDBNow()
        {
            // The time comes from the database session rather than the web server clock, so it
            // agrees with timestamps the database writes itself.
            return Convert.ToDateTime(Funs.DB.ExecuteScalar("SELECT localtimestamp"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 流程中该控件已有的签章是否仍为当前签章（再次签章前设为 false，旧签章留作记录）
        /// </summary>
        public static void UpdateESignReflection(long runId, string itemId, int type, bool isReflected)
        {
            // Every sign row for this run and control gets the flag. A null itemId is matched as
            // "".
            Funs.DB.ExecuteScalar("UPDATE org_flow_sign SET reflected = @0 WHERE run_id = @1 AND item_id = @2", isReflected, runId, itemId ?? "");
        }

        /// <summary>
        /// 表单数据是否把该控件标为审批人的签章（&lt;控件&gt;_Approver 为 1 或 true）
        /// </summary>
        public static bool IsApprover(string extendedItemData, string itemId)
        {
            string strValue = ExpressFlow.Shared.DataHelper.JsonGetValue(extendedItemData, itemId + "_Approver");
            // The key is the control id plus "_Approver", so control "sign1" reads
            // "sign1_Approver". Only "1" or "true" (in any case) count; anything else, including a
            // missing value, gives false.
            return strValue == "1" || string.Equals(strValue, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// 请求的设备
    /// </summary>
    public class AppUserAgent
    {
        /// <summary>
        /// 手机应用
        /// </summary>
        public bool IsNative { get; set; }

        /// <summary>
        /// 手机（应用或浏览器）
        /// </summary>
        public bool IsMobile { get; set; }
    }
}
