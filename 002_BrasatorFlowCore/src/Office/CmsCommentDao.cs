/*
 * Writes, deletes and lists rows of the CmsComment table for one post. Insert and Delete each open
 * their own connection from OfficeParam and dispose of it when the statement ends. The listing
 * goes through SqlServerProvider instead and returns a DataTable rather than CmsCommentData
 * objects.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Brasator.Common;
using System.Data;

namespace Brasator.FlowCore.Office
{
    public class CmsCommentDao
    {
        public static void Insert(CmsCommentData data)
        {
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                SqlBuilder dbSql = new SqlBuilder();
                dbSql.Add("insert into CmsComment (");
                dbSql.Add("PostId ");
                dbSql.Add(", CommentContent ");
                dbSql.Add(", CommentTime ");
                dbSql.Add(", UserId ");
                dbSql.Add(", UserName ");
                dbSql.Add(", DeptName)");
                dbSql.Add("values (");
                dbSql.Add("@PostId");
                dbSql.Add(", @CommentContent");
                // CommentTime is not a parameter: the provider's current-time expression is pasted
                // into the values list, so the database clock sets it and data.CommentTime is
                // never sent.
                dbSql.Add(", " + NPDatabase.SQLServerProvider.DBCurtime);
                dbSql.Add(", @UserId");
                dbSql.Add(", @UserName");
                dbSql.Add(", @DeptName)");
                conn.Query(dbSql.ToString(), new
                {
                    PostId = data.PostId,
                    CommentContent = data.CommentContent,
                    UserId = data.UserId,
                    UserName = data.UserName,
                    DeptName = data.DeptName
                });
            }
        }

        /// <summary>
        /// A row is removed only when both ids match it; a pair that matches no row deletes nothing
        /// and raises no error.
        /// </summary>
        public static void Delete(long postId, long commentId)
        {
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                string sql = string.Concat(new string[]
                {
                    "delete from CmsComment where PostId = ",
                    postId.ToString(),
                    " and CommentId = ",
                    commentId.ToString()
                });
                conn.Query(sql);
            }
        }

        /// <summary>
        /// 根据发表取得评论表
        /// </summary>
        /// <param name="postId"></param>
        /// <returns></returns>
        public static DataTable SelectByPostId(long postId)
        {
            // Only rows with CommentStatus 1 come back, oldest first by CommentTime; a post with
            // no such comments yields an empty table.
            string sql = "select * from [CmsComment] where PostId = " + postId + " and CommentStatus=1 order by CommentTime ";
            return SqlServerProvider.GetDataTable(sql);
        }
    }
}
