/*
 * Reads, counts and writes announcements and their comments. Every list query is built from the
 * shared Columns and From fragments plus the clause produced by Where. Where also fills the
 * parameter list that must then go into the same Query call. The user id and manager flag are
 * fixed in the constructor. Together they decide whether Where limits rows to the user's
 * recipients and to the current publishing period. Reading an announcement increments its view
 * count and adds the user to a comma-separated readers text. That same text is later parsed by
 * CountReaders and matched in GetRecipients. The static members need no user.
 */
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 公告（视图 OFFICE_ANNOUNCEMENT 等，表 org_announcement）：公告各页共用的查询、阅读计数与回复。
    /// 用户只看到发给自己（OFFICE_ANNOUNCEMENT_TO_USER）且在发布期内（按日）的公告；管理员看到全部公告。
    /// </summary>
    public class Announcement
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 是否为管理页（不限阅读范围与发布期）
        /// </summary>
        private readonly bool _isManager;

        /// <summary>
        /// Shared select list for list and detail queries. comment_count is a correlated subquery,
        /// so each row carries its own number of comments.
        /// </summary>
        private const string Columns = "SELECT a.announcement_id, a.subject, a.begin_date, a.end_date, a.is_com_priv, a.attachment, a.send_time, a.view_count, a.readers," +
            " a.user_id, u.user_name, u.dept_id, d.dept_name, t.to_id, t.to_user," +
            " (SELECT count(*) FROM org_announcement_comment c WHERE c.announcement_id = a.announcement_id) AS comment_count";

        /// <summary>
        /// LEFT JOINs keep an announcement even when its author, department or recipient row is
        /// missing.
        /// </summary>
        private const string From = " FROM office_announcement a LEFT JOIN office_announcement_to_id t ON t.announcement_id = a.announcement_id" +
            " LEFT JOIN org_user u ON u.id = a.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        /// <param name="isManager">管理页为真</param>
        public Announcement(long userId, bool isManager = false)
        {
            _userId = userId;
            _isManager = isManager;
        }

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 查询条件：阅读范围与发布期（非管理页），标题包含 subject，开始日期在 begin 与 end（含当日）之间；空值不限
        /// </summary>
        private string Where(string subject, string begin, string end, List<SqlParameter> parameters)
        {
            // "1 = 1" lets every optional filter below be appended with AND, whatever combination
            // applies.
            string strWhere = " WHERE 1 = 1";
            if (!_isManager)
            {
                // Non-managers see only announcements addressed to them whose begin and end dates
                // enclose today, compared by date only. Managers skip both limits.
                strWhere += " AND a.announcement_id IN (SELECT announcement_id FROM office_announcement_to_user WHERE user_id = @user_id)" +
                    " AND a.begin_date::date <= current_date AND a.end_date::date >= current_date";
                parameters.Add(new SqlParameter("@user_id", _userId));
            }
            if (!string.IsNullOrEmpty(subject))
            {
                strWhere += " AND a.subject LIKE @subject";
                // The subject is wrapped in % to match anywhere in the title.
                parameters.Add(new SqlParameter("@subject", "%" + subject + "%"));
            }
            // A begin value that does not parse adds no lower bound. The bound is the start of
            // that day.
            if (DateTime.TryParse(begin, out DateTime beginTime))
            {
                strWhere += " AND a.begin_date >= @begin_time";
                parameters.Add(new SqlParameter("@begin_time", beginTime.Date) { DbType = DbType.DateTime2 });
            }
            if (DateTime.TryParse(end, out DateTime endTime))
            {
                strWhere += " AND a.begin_date < @end_time";
                // The end bound is midnight after the given day with a strict "<", so an
                // announcement beginning at any time on the end day is still included.
                parameters.Add(new SqlParameter("@end_time", endTime.Date.AddDays(1)) { DbType = DbType.DateTime2 });
            }
            return strWhere;
        }

        /// <summary>
        /// 符合条件的公告数
        /// </summary>
        public long GetTotalItem(string subject, string begin, string end)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Uses the same From and Where as the list query, so the total matches the rows that
            // paging walks through.
            return Convert.ToInt64(Query("SELECT count(*)" + From + Where(subject, begin, end, parameters), parameters.ToArray()).Rows[0][0]);
        }

        /// <summary>
        /// 符合条件的公告（第 page 页，每页 pageSize 条；pageSize 为 0 时全部）：重要公告在前，新的在前
        /// </summary>
        public DataTable GetAnnouncements(long page, int pageSize, string subject, string begin, string end)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Important announcements come first, then the newest by send time. announcement_id
            // breaks ties so pages do not overlap or skip rows.
            string strSql = Columns + From + Where(subject, begin, end, parameters) + " ORDER BY a.is_com_priv DESC, a.send_time DESC, a.announcement_id DESC";
            if (pageSize > 0)
            {
                strSql += " LIMIT @page_size OFFSET @offset";
                parameters.Add(new SqlParameter("@page_size", pageSize));
                // Page numbers below 1 are treated as page 1. For example, page 3 with pageSize 20
                // gives OFFSET 40, and page 0 gives OFFSET 0.
                parameters.Add(new SqlParameter("@offset", Math.Max(page - 1, 0) * pageSize));
            }
            return Query(strSql, parameters.ToArray());
        }

        /// <summary>
        /// 一条公告（含内容 announcement_content）；当前用户看不到时为空表
        /// </summary>
        public DataTable GetCurrent(long announcementId)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@announcement_id", announcementId) };
            // Empty filters leave only the visibility rule for non-managers. The result is an
            // empty table when the announcement is not visible to the user or does not exist.
            return Query(Columns + ", a.announcement_content, a.announcement_richtext" + From + Where("", "", "", parameters) + " AND a.announcement_id = @announcement_id",
                parameters.ToArray());
        }

        /// <summary>
        /// 阅读计数加一，并记入当前用户为已阅读人
        /// </summary>
        public void UpdateViewCount(long announcementId)
        {
            // view_count always goes up by one, but the user is added to readers only once. Both
            // sides are wrapped in commas so ids match whole: ",12,7," matches ",7," but not
            // ",1,". NULLIF turns an empty readers value into NULL, which concat_ws skips, so no
            // leading comma appears. The id is passed as text because readers is text.
            Execute("UPDATE org_announcement SET view_count = view_count + 1, readers = CASE WHEN ',' || coalesce(readers, '') || ',' LIKE '%,' || @user_id || ',%' THEN readers" +
                " ELSE concat_ws(',', NULLIF(readers, ''), @user_id) END WHERE announcement_id = @announcement_id",
                new SqlParameter("@user_id", _userId.ToString()), new SqlParameter("@announcement_id", announcementId));
        }

        /// <summary>
        /// 已阅读人数（readers 为逗号分隔的人员编号）
        /// </summary>
        public static int CountReaders(string readers)
        {
            // Empty entries and repeats are ignored: "5,5,,9" counts 2.
            return (readers ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct().Count();
        }

        /// <summary>
        /// 逗号分隔的编号对应的名称，以逗号分隔（sql 取编号列表 @ids 中各编号的名称）
        /// </summary>
        private static string Names(string sql, string ids)
        {
            // Entries are trimmed, and any that are not non-negative numbers are dropped: " 3,
            // x,7" becomes [3,7].
            long[] arrIds = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(id => long.TryParse(id, out long value) ? value : -1).Where(id => id >= 0).ToArray();
            if (arrIds.Length == 0)
            {
                // With no usable ids the database is not queried at all.
                return "";
            }
            // The sql must read @ids as a comma list and return a "name" column. Names come back
            // ordered by id, and ids with no row are simply absent.
            DataTable dtbNames = Query(sql + " ORDER BY 1", new SqlParameter("@ids", string.Join(",", arrIds)));
            return string.Join(",", dtbNames.Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["name"])));
        }

        /// <summary>
        /// 人员姓名（"ALL_USER" 为全体人员）
        /// </summary>
        public static string GetUserNames(string userIds)
        {
            // Only the exact text "ALL_USER" is the sentinel; anything else is looked up as ids.
            return userIds == "ALL_USER" ? "全体人员"
                : Names("SELECT user_id AS id, user_name AS name FROM user_info WHERE user_id = ANY (string_to_array(@ids, ',')::bigint[])", userIds);
        }

        /// <summary>
        /// 部门名称（"ALLDEPT_PRIV" 为全部部门）
        /// </summary>
        public static string GetDeptNames(string deptIds)
        {
            return deptIds == "ALLDEPT_PRIV" ? "全部部门"
                : Names("SELECT dept_id AS id, dept_name AS name FROM department WHERE dept_id = ANY (string_to_array(@ids, ',')::bigint[])", deptIds);
        }

        /// <summary>
        /// 公告的回复（列 comment_id, user_id, user_name, dept_name, comment_content, reply_time）
        /// </summary>
        public static DataTable GetComments(long announcementId)
        {
            // Comments come back oldest first, with comment_id ordering comments that share a
            // time.
            return Query("SELECT c.comment_id, c.user_id, u.user_name, d.dept_name, c.comment_content, c.reply_time FROM org_announcement_comment c" +
                " LEFT JOIN org_user u ON u.id = c.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id" +
                " WHERE c.announcement_id = @announcement_id ORDER BY c.reply_time, c.comment_id", new SqlParameter("@announcement_id", announcementId));
        }

        /// <summary>
        /// 当前用户发布公告：发给部门 toId（逗号分隔的编号，"ALLDEPT_PRIV" 为全部部门）与人员 toUser（逗号分隔的 org_user.id，
        /// "ALL_USER" 为全体人员），attachmentId 为附件编号；返回公告编号
        /// </summary>
        public long Add(string toId, string toUser, string subject, string content, DateTime beginDate, DateTime endDate, bool isImportant, string attachmentId)
        {
            // A single statement inserts the announcement, takes its new id from RETURNING and
            // inserts the recipient row with that id. The id returned is read from the second
            // insert. Null content is stored as NULL, while null attachment or recipient lists are
            // stored as "". Send and update times come from the database's now(). isImportant is
            // stored as 1 or 0, which the list ordering sorts on.
            return Convert.ToInt64(Query("WITH a AS (INSERT INTO org_announcement (user_id, subject, begin_date, end_date, announcement_content, is_com_priv, attachment," +
                " send_time, last_update_time, update_user_id) VALUES (@user_id, @subject, @begin_date, @end_date, @content, @is_com_priv, @attachment, now(), now(), @user_id)" +
                " RETURNING announcement_id) INSERT INTO org_announcement_to (announcement_id, to_id, to_user) SELECT announcement_id, @to_id, @to_user FROM a RETURNING announcement_id",
                new SqlParameter("@user_id", _userId), new SqlParameter("@subject", subject), new SqlParameter("@begin_date", beginDate) { DbType = DbType.DateTime2 },
                new SqlParameter("@end_date", endDate) { DbType = DbType.DateTime2 }, new SqlParameter("@content", (object)content ?? DBNull.Value),
                new SqlParameter("@is_com_priv", isImportant ? 1 : 0), new SqlParameter("@attachment", (object)attachmentId ?? ""),
                new SqlParameter("@to_id", (object)toId ?? ""), new SqlParameter("@to_user", (object)toUser ?? "")).Rows[0][0]);
        }

        /// <summary>
        /// 当前用户回复公告
        /// </summary>
        public void AddComment(long announcementId, string content)
        {
            Execute("INSERT INTO org_announcement_comment (announcement_id, user_id, comment_content) VALUES (@announcement_id, @user_id, @comment_content)",
                new SqlParameter("@announcement_id", announcementId), new SqlParameter("@user_id", _userId), new SqlParameter("@comment_content", content));
        }

        /// <summary>
        /// 删除公告的一条回复
        /// </summary>
        public static void DeleteComment(long announcementId, long commentId)
        {
            // Both ids must match, so a comment id that belongs to another announcement deletes
            // nothing.
            Execute("DELETE FROM org_announcement_comment WHERE announcement_id = @announcement_id AND comment_id = @comment_id",
                new SqlParameter("@announcement_id", announcementId), new SqlParameter("@comment_id", commentId));
        }

        /// <summary>
        /// 公告的阅读人（发给的全部在职人员），按部门排列（列 user_id, user_name, dept_id, dept_name, is_read）
        /// </summary>
        public static DataTable GetRecipients(long announcementId)
        {
            // Lists only the users resolved in office_announcement_to_user. is_read uses the same
            // comma-wrapped match as UpdateViewCount, giving 1 when the user's id is in readers.
            return Query("SELECT u.user_id, u.user_name, u.dept_id, u.dept_name," +
                " CASE WHEN ',' || coalesce(a.readers, '') || ',' LIKE '%,' || u.user_id || ',%' THEN 1 ELSE 0 END AS is_read" +
                " FROM office_announcement_to_user t JOIN user_info u ON u.user_id = t.user_id JOIN office_announcement a ON a.announcement_id = t.announcement_id" +
                " WHERE t.announcement_id = @announcement_id ORDER BY u.dept_id, u.user_id", new SqlParameter("@announcement_id", announcementId));
        }
    }
}
