/*
 * Collects helpers shared across pages: password-age expiry, paging and progress-bar HTML, and
 * unique storage names. The paging size and page-link limit come from new
 * Belsalia.FlowCore.SystemConfig() each time they are read. File.NewFileName builds its names
 * through NewFullPath.
 */
using System.Globalization;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 全局方法
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 密码有效期检查：超过 account_lockrule 的 SEC_PWD_AGE 天数未修改的密码清除修改时间，用户须重新修改
        /// </summary>
        public static void CheckPassValidity(int userId)
        {
            // When no SEC_PWD_AGE rule has flag 'Y', the subquery yields NULL and so does
            // make_interval, so the comparison is NULL and no row is cleared.
            SqlHelper.ExecuteNonQuery(Common.InitConnectString(), CommandType.Text,
                "UPDATE org_user SET last_change_pass = NULL WHERE id = @id AND last_change_pass < now() - make_interval(days => " +
                "(SELECT lock_rule_value::int FROM account_lockrule WHERE lock_rule_keyno = 'SEC_PWD_AGE' AND lock_rule_flag = 'Y'))",
                new SqlParameter("@id", userId));
        }

        /// <summary>
        /// 附件目录与文件名的分隔符
        /// </summary>
        public const string FILE_DIR_SPLITE_STRING = "/";

        /// <summary>
        /// 每页的记录数（设置 AppSettings:PageSize）
        /// </summary>
        public static int InitPageSize => new Belsalia.FlowCore.SystemConfig().PageSize;

        /// <summary>
        /// 分页页码（链接 ?pager=）；没有记录时为空
        /// </summary>
        public static string MakePager(int pageSize, long totalItems, long currentPage)
        {
            // With no records, the page gets no pager at all.
            if (totalItems <= 0)
            {
                return "";
            }
            // This is ceiling division. For example, 45 items at 20 per page gives (45 + 19) / 20
            // = 3 pages. pageSize must be above zero, or the division throws.
            long totalPages = (totalItems + pageSize - 1) / pageSize;
            // The requested page is clamped to the range 1..totalPages, so asking for page 7 of 3
            // shows page 3 and asking for page 0 shows page 1.
            return new AppPager(totalItems, Math.Min(Math.Max(currentPage, 1), totalPages), pageSize, new Belsalia.FlowCore.SystemConfig().MaxPages).GetPagerBar("");
        }

        /// <summary>
        /// 进度条（percent 为 0 到 100 的百分数；isDone 为真时显示为已完成）
        /// </summary>
        public static string MakeProgressBar(string percent, bool isDone)
        {
            // "150" becomes 100, "-5" becomes 0, and text that is not an integer becomes 0.
            int intPercent = int.TryParse(percent, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue) ? Math.Clamp(intValue, 0, 100) : 0;
            return "<div class=\"progress\" title=\"" + intPercent + "%\"><div class=\"progress-bar" + (isDone ? " bg-success" : "") + "\" role=\"progressbar\" style=\"width: "
                + intPercent + "%\" aria-valuenow=\"" + intPercent + "\" aria-valuemin=\"0\" aria-valuemax=\"100\">" + intPercent + "%</div></div>";
        }

        /// <summary>
        /// 进度条（100% 时显示为已完成）
        /// </summary>
        public static string MakeProgressBar(string percent)
        {
            // Only the exact string "100" counts as done; "100.0" or " 100" do not.
            return MakeProgressBar(percent, percent == "100");
        }

        /// <summary>
        /// 不重复的存储文件名（保留扩展名）
        /// </summary>
        public static string NewFullPath(string fileName)
        {
            // The name is a 17-digit local timestamp down to milliseconds, then the first 8 hex
            // characters of a new GUID, then the extension. A null or extensionless name gives no
            // extension.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N")[..8] + Path.GetExtension(Path.GetFileName(fileName ?? ""));
        }
    }
}
