using System;
using System.Data;
using System.Data.Common;
using Brasator.FlowCore.Data;
using Dapper;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 新闻公告数据访问类（表 org_news；用户编号为 org_user.id）
    /// </summary>
    public class NewsDao
    {
        /// <summary>
        /// 列：新闻各列，加发送人姓名、部门与评论数
        /// </summary>
        private const string Columns = "SELECT n.news_id, n.user_id, u.user_name, u.dept_id, d.dept_name, n.to_id, n.to_user, n.subject, n.news_content, n.send_time," +
            " n.attachment_id, n.view_count, n.readers, n.home_picture, (SELECT COUNT(*) FROM org_news_comment c WHERE c.news_id = n.news_id) AS comment_count";

        private const string From = " FROM org_news n LEFT JOIN org_user u ON CONCAT(u.id, '') = n.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id";

        /// <summary>
        /// 用户 @user_id 可阅读：发往全部部门（0）、其所在部门或其本人
        /// </summary>
        private const string Visible = " WHERE (CONCAT(',', n.to_id, ',') LIKE '%,0,%' OR CONCAT(',', n.to_user, ',') LIKE CONCAT('%,', @user_id, ',%')" +
            " OR EXISTS (SELECT 1 FROM org_user r WHERE CONCAT(r.id, '') = @user_id AND CONCAT(',', n.to_id, ',') LIKE CONCAT('%,', r.dept_id, ',%')))";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value) { DbType = DbType.String };
        }

        /// <summary>
        /// 分页查询：isCountNumber 为真时只返回总数（列 total_items），否则返回第 pageIndex 页（从 1 起）
        /// </summary>
        private static DataTable Paged(string where, Int64 pageSize, Int64 pageIndex, bool isCountNumber, DbDataType dbType, params SqlParameter[] parameters)
        {
            if (isCountNumber)
            {
                return Query("SELECT COUNT(*) AS total_items" + From + where, parameters);
            }
            string page = dbType == DbDataType.SqlServer
                ? " ORDER BY n.send_time DESC, n.news_id DESC OFFSET @offset ROWS FETCH NEXT @page_size ROWS ONLY"
                : " ORDER BY n.send_time DESC, n.news_id DESC LIMIT @page_size OFFSET @offset";
            SqlParameter[] all = new SqlParameter[parameters.Length + 2];
            parameters.CopyTo(all, 0);
            all[parameters.Length] = new SqlParameter("@page_size", pageSize);
            all[parameters.Length + 1] = new SqlParameter("@offset", Math.Max(pageIndex - 1, 0) * pageSize);
            return Query(Columns + From + where + page, all);
        }

        /// <summary>
        /// 查询首页公告
        /// </summary>
        public static DataTable Home(string userId)
        {
            return SelectPaged(10, 1, false, userId);
        }

        /// <summary>
        /// 修改首页公告图片
        /// </summary>
        public static void HomePicture(Int64 newsId, string homePicture)
        {
            Execute("UPDATE org_news SET home_picture = @home_picture WHERE news_id = @news_id", Param("@home_picture", homePicture), new SqlParameter("@news_id", newsId));
        }

        /// <summary>
        /// 插入
        /// </summary>
        public static void Insert(NewsData data)
        {
            Execute("INSERT INTO org_news (user_id, to_id, to_user, subject, news_content, send_time, attachment_id, view_count, readers)" +
                " VALUES (@user_id, @to_id, @to_user, @subject, @news_content, @send_time, @attachment_id, @view_count, @readers)",
                Param("@user_id", data.UserId), Param("@to_id", data.ToId), Param("@to_user", data.ToUser), Param("@subject", data.Subject),
                Param("@news_content", data.NewsContent), new SqlParameter("@send_time", data.SendTime == default ? DateTime.Now : data.SendTime) { DbType = DbType.DateTime2 },
                Param("@attachment_id", data.AttachmentId), new SqlParameter("@view_count", data.ViewCount), Param("@readers", data.Readers));
        }

        /// <summary>
        /// 修改
        /// </summary>
        public static void Update(NewsData data)
        {
            Execute("UPDATE org_news SET to_id = @to_id, to_user = @to_user, subject = @subject, news_content = @news_content, attachment_id = @attachment_id," +
                " view_count = @view_count, readers = @readers WHERE news_id = @news_id",
                Param("@to_id", data.ToId), Param("@to_user", data.ToUser), Param("@subject", data.Subject), Param("@news_content", data.NewsContent),
                Param("@attachment_id", data.AttachmentId), new SqlParameter("@view_count", data.ViewCount), Param("@readers", data.Readers),
                new SqlParameter("@news_id", data.NewsId));
        }

        /// <summary>
        /// 删除
        /// </summary>
        public static void Delete(Int64 newsId)
        {
            Execute("DELETE FROM org_news WHERE news_id = @news_id", new SqlParameter("@news_id", newsId));
        }

        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByNewsId(Int64 newsId, string userId)
        {
            return Query(Columns + From + Visible + " AND n.news_id = @news_id", Param("@user_id", userId), new SqlParameter("@news_id", newsId));
        }

        /// <summary>
        /// 根据编号查询（管理员返回DataTable）
        /// </summary>
        public static DataTable ManagerSelectByNewsId(Int64 newsId)
        {
            return Query(Columns + From + " WHERE n.news_id = @news_id", new SqlParameter("@news_id", newsId));
        }

        /// <summary>
        /// 查询（管理员分页）
        /// </summary>
        public static DataTable ManagerSelectPaged(Int64 pageSize, Int64 pageIndex, bool isCountNumber)
        {
            switch (DbConfig.GetDbDataType())
            {
                case DbDataType.PostgreSQL:
                    return ManagerSelectPagedPostgreSQL(pageSize, pageIndex, isCountNumber);
                case DbDataType.MySQL:
                    return ManagerSelectPagedMySQL(pageSize, pageIndex, isCountNumber);
                default:
                    return Paged("", pageSize, pageIndex, isCountNumber, DbDataType.SqlServer);
            }
        }

        /// <summary>
        /// 查询（管理员使用分页）
        /// </summary>
        public static DataTable ManagerSelectPagedPostgreSQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber)
        {
            return Paged("", pageSize, pageIndex, isCountNumber, DbDataType.PostgreSQL);
        }

        /// <summary>
        /// 查询（管理员使用分页）
        /// </summary>
        public static DataTable ManagerSelectPagedMySQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber)
        {
            return Paged("", pageSize, pageIndex, isCountNumber, DbDataType.MySQL);
        }

        /// <summary>
        /// 查询（分页）
        /// </summary>
        public static DataTable SelectPaged(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId)
        {
            switch (DbConfig.GetDbDataType())
            {
                case DbDataType.PostgreSQL:
                    return SelectPagedPostgreSQL(pageSize, pageIndex, isCountNumber, userId);
                case DbDataType.MySQL:
                    return SelectPagedMySQL(pageSize, pageIndex, isCountNumber, userId);
                default:
                    return Paged(Visible, pageSize, pageIndex, isCountNumber, DbDataType.SqlServer, Param("@user_id", userId));
            }
        }

        /// <summary>
        /// 查询（使用分页）
        /// </summary>
        public static DataTable SelectPagedPostgreSQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId)
        {
            return Paged(Visible, pageSize, pageIndex, isCountNumber, DbDataType.PostgreSQL, Param("@user_id", userId));
        }

        /// <summary>
        /// 查询（使用分页）
        /// </summary>
        public static DataTable SelectPagedMySQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId)
        {
            return Paged(Visible, pageSize, pageIndex, isCountNumber, DbDataType.MySQL, Param("@user_id", userId));
        }
    }
}
