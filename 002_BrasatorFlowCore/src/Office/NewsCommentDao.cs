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
    /// 新闻评论数据访问类
    /// </summary>
    public class NewsCommentDao
    {
        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary> 
        /// 插入
        /// </summary>
        public static void Insert(NewsCommentData data)
        {
            Execute("INSERT INTO org_news_comment (news_id, user_id, comment_content, reply_time) VALUES (@news_id, @user_id, @comment_content, @reply_time)",
                new SqlParameter("@news_id", data.NewsId), new SqlParameter("@user_id", data.UserId),
                new SqlParameter("@comment_content", data.CommentContent), new SqlParameter("@reply_time", data.ReplyTime == default ? DateTime.Now : data.ReplyTime) { DbType = DbType.DateTime2 });
        }

        /// <summary> 
        /// 删除
        /// </summary>
        public static void Delete(Int64 commentId)
        {
            Execute("DELETE FROM org_news_comment WHERE comment_id = @comment_id", new SqlParameter("@comment_id", commentId));
        }

        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByNewsId(Int64 newsId)
        {
            // 评论人姓名与部门取自 org_user / org_department（用户编号为 org_user.id）
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
                "SELECT c.comment_id, c.news_id, c.user_id, u.user_name, d.dept_name, c.comment_content, c.reply_time FROM org_news_comment c" +
                " LEFT JOIN org_user u ON CONCAT(u.id, '') = c.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id" +
                " WHERE c.news_id = @news_id ORDER BY c.reply_time, c.comment_id", new SqlParameter("@news_id", newsId)).Tables[0];
        }
    }
}
