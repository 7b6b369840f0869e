/*
 * Reads and updates news items in org_news, partly through NewsDao and NewsCommentDao and partly
 * through raw SQL run by Query. Old pages expect f-prefixed column names. GetCurrent renames the
 * DAO's columns after the fact, while GetNews aliases them in its SQL. The ReadersSql expression
 * is spliced into both GetReaders and GetNews, so both give the same reader lists. Where builds
 * the shared filter and fills the parameter list that GetTotalItem and GetNews then pass on. Only
 * UpdateViewCount uses the instance's user id.
 */
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 信息（新闻）：表 org_news，经 NewsDao / NewsCommentDao；列名为旧页面所用的 f 前缀名
    /// </summary>
    public class News
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 可阅读人：发往全部部门（0）时为 "0"，否则为指定人员与所发部门人员的编号，以逗号分隔
        /// </summary>
        private const string ReadersSql = "CASE WHEN ',' || coalesce(n.to_id, '') || ',' LIKE '%,0,%' THEN '0' ELSE concat_ws(',', NULLIF(n.to_user, ''), " +
            "(SELECT string_agg(u.id::text, ',') FROM org_user u WHERE ',' || coalesce(n.to_id, '') || ',' LIKE '%,' || u.dept_id || ',%')) END";

        /// <summary>
        /// NewsDao 列名与旧列名的对应
        /// </summary>
        private static readonly string[,] LegacyNames =
        {
            { "news_id", "fid" }, { "subject", "fsubject" }, { "dept_id", "fdeptid" }, { "user_id", "fsenduserid" }, { "send_time", "fsendtime" },
            { "view_count", "fviewno" }, { "news_content", "fcontext" }, { "attachment_id", "fattachment" }
        };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        public News(long userId)
        {
            _userId = userId;
        }

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            // Only the first result set is returned.
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 当前信息（列 fsubject, fdeptid, fsenduserid, fsendtime, fviewno, fcontext, fattachment）
        /// </summary>
        public static DataTable GetCurrent(long newsId)
        {
            DataTable dtbNews = NewsDao.ManagerSelectByNewsId(newsId);
            // This walks all eight pairs in LegacyNames. Each DAO column named there must be
            // present, because Columns[...] returns null for a missing name and the rename then
            // throws.
            for (int i = 0; i < LegacyNames.GetLength(0); i++)
            {
                // The rename is done in place on the returned table. Columns not listed keep their
                // DAO names.
                dtbNews.Columns[LegacyNames[i, 0]].ColumnName = LegacyNames[i, 1];
            }
            return dtbNews;
        }

        /// <summary>
        /// 可阅读此信息的人员编号（"0" 为全体）
        /// </summary>
        public static string GetReaders(long newsId)
        {
            // ReadersSql wraps to_id in commas before matching. For example, to_id "3,0" contains
            // ",0," and gives "0". to_id "2,5" with to_user "7,9" gives "7,9" followed by the ids
            // of every user in department 2 or 5. An empty to_user turns into NULL, and concat_ws
            // skips it.
            DataTable dtbReaders = Query("SELECT " + ReadersSql + " FROM org_news n WHERE n.news_id = @news_id", new SqlParameter("@news_id", newsId));
            // For an unknown news id the result is "".
            return dtbReaders.Rows.Count > 0 ? Convert.ToString(dtbReaders.Rows[0][0]) : "";
        }

        /// <summary>
        /// 信息标题
        /// </summary>
        public static string GetSubject(long newsId)
        {
            // This reads the DAO's own column name "subject", because no rename happens here.
            DataTable dtbNews = NewsDao.ManagerSelectByNewsId(newsId);
            return dtbNews.Rows.Count > 0 ? Convert.ToString(dtbNews.Rows[0]["subject"]) : "";
        }

        /// <summary>
        /// 删除信息（连同评论）
        /// </summary>
        public static void Delete(long newsId)
        {
            NewsDao.Delete(newsId);
        }

        /// <summary>
        /// 信息总数
        /// </summary>
        public static int CountNews()
        {
            // The count is taken from the total_items column of the first row that the paged DAO
            // query returns.
            return Convert.ToInt32(NewsDao.ManagerSelectPaged(0, 1, true).Rows[0]["total_items"]);
        }

        /// <summary>
        /// 发表评论
        /// </summary>
        public static void AddComment(long newsId, string content, long userId)
        {
            // The user id is stored as text, and the reply time is the server's local time.
            NewsCommentDao.Insert(new NewsCommentData { NewsId = newsId, UserId = userId.ToString(), CommentContent = content, ReplyTime = DateTime.Now });
        }

        /// <summary>
        /// 查询条件：标题包含 subject，发送时间在 begin 与 end（含当日）之间；空值不限
        /// </summary>
        private static string Where(string subject, string begin, string end, List<SqlParameter> parameters)
        {
            // "1 = 1" lets every condition below be appended with AND.
            string strWhere = " WHERE 1 = 1";
            if (!string.IsNullOrEmpty(subject))
            {
                strWhere += " AND n.subject LIKE @subject";
                // The value is wrapped in % on both sides, so any % or _ typed by the user also
                // acts as a LIKE wildcard.
                parameters.Add(new SqlParameter("@subject", "%" + subject + "%"));
            }
            // The date is parsed with the current culture. Empty or unparsable text adds no lower
            // bound.
            if (DateTime.TryParse(begin, out DateTime beginTime))
            {
                strWhere += " AND n.send_time >= @begin_time";
                // The begin value is cut back to midnight, so the whole begin day is included.
                parameters.Add(new SqlParameter("@begin_time", beginTime.Date) { DbType = DbType.DateTime2 });
            }
            if (DateTime.TryParse(end, out DateTime endTime))
            {
                strWhere += " AND n.send_time < @end_time";
                // The end day plus one, used as an exclusive bound, includes every moment of the
                // end day. For example, end day D gives send_time < D+1 at 00:00.
                parameters.Add(new SqlParameter("@end_time", endTime.Date.AddDays(1)) { DbType = DbType.DateTime2 });
            }
            return strWhere;
        }

        /// <summary>
        /// 符合条件的信息数（type 为查询类型，信息不分类型）
        /// </summary>
        public long GetTotalItem(string subject, string type, string begin, string end)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Where fills parameters before ToArray runs, so it must be called first. The type
            // argument is not used.
            return Convert.ToInt64(Query("SELECT count(*) FROM org_news n" + Where(subject, begin, end, parameters), parameters.ToArray()).Rows[0][0]);
        }

        /// <summary>
        /// 符合条件的信息（第 pageIndex 页，每页 pageSize 条；pageSize 为 0 时全部），按发送时间排序（order 为 "asc" 时升序）
        /// 列 fid, fsubject, fsendtime, fsenduserid, fsendusername, fdeptname, fviewno, fattachment, fcommentno, freaders
        /// </summary>
        public DataTable GetNews(int pageIndex, int pageSize, string subject, string type, string userIds, string begin, string end, string order)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Only "asc" in any case sorts ascending; any other value, null included, sorts
            // descending. news_id breaks ties so page boundaries stay stable. u.id is cast to text
            // because n.user_id holds the id as text.
            string strSql = "SELECT n.news_id AS fid, n.subject AS fsubject, n.send_time AS fsendtime, n.user_id AS fsenduserid, u.user_name AS fsendusername," +
                " d.dept_name AS fdeptname, n.view_count AS fviewno, n.attachment_id AS fattachment," +
                " (SELECT count(*) FROM org_news_comment c WHERE c.news_id = n.news_id) AS fcommentno, " + ReadersSql + " AS freaders" +
                " FROM org_news n LEFT JOIN org_user u ON u.id::text = n.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id" +
                Where(subject, begin, end, parameters) +
                " ORDER BY n.send_time " + (string.Equals(order, "asc", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC") + ", n.news_id";
            // A pageSize of 0 or less returns every matching row.
            if (pageSize > 0)
            {
                strSql += " LIMIT @page_size OFFSET @offset";
                parameters.Add(new SqlParameter("@page_size", pageSize));
                // Pages are numbered from 1, and 0 or negative is treated as 1. For example, page
                // 3 at 20 per page gives OFFSET 40.
                parameters.Add(new SqlParameter("@offset", Math.Max(pageIndex - 1, 0) * pageSize));
            }
            return Query(strSql, parameters.ToArray());
        }

        /// <summary>
        /// 阅读计数加一，并记入当前用户为已阅读人
        /// </summary>
        public void UpdateViewCount(long newsId)
        {
            // view_count goes up on every call, even a repeat. This readers column is not what
            // ReadersSql reads. The user id is appended only when it is not already in the list:
            // readers "4,9" stays the same for user 9 and becomes "4,9,12" for user 12, and NULL
            // or empty becomes "12".
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_news SET view_count = view_count + 1, readers = CASE WHEN ',' || coalesce(readers, '') || ',' LIKE '%,' || @user_id || ',%' THEN readers" +
                " ELSE concat_ws(',', NULLIF(readers, ''), @user_id) END WHERE news_id = @news_id",
                new SqlParameter("@user_id", _userId.ToString()), new SqlParameter("@news_id", newsId));
        }
    }
}
