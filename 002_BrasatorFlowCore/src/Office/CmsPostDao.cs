/*
 * Reads, writes and pages through posts in the CmsPost table, paging through stored procedures on
 * SQL Server, PostgreSQL or MySQL. Single-post reads return DataTables, which GetByPostId and
 * HomePicture turn into CmsPostData. HomePicture then feeds the loaded object back into Update, so
 * the read must succeed first. All six paged methods share one shape: they read a post table and,
 * when isCountNumber is set, a count table. They rename these "Post" and "Count", put them into
 * one NPDataSet and return the "Post" table.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Brasator.Common;
using System;
using System.Data;

namespace Brasator.FlowCore.Office
{
    using UpdateInfo = Update;

    public class CmsPostDao
    {
        /// <summary>
        /// Runs SP_CmsPostHome with the post type and user id and returns only the table that
        /// GetTable(1) picks from its results.
        /// </summary>
        public static DataTable Home(string postType, string userId)
        {
            return SqlServerProvider.StoredProcedure("SP_CmsPostHome", new DynamicParameters(new
            {
                _postType = postType,
                _userId = userId
            })).GetTable(1);
        }

        /// <summary>
        /// Read-modify-write: loads the "Picture" post that has PostStatus 1, sets its HomePicture,
        /// marks it for the home page with ShowHome "1", and writes it back through Update. The
        /// other properties handed to Update hold the values just read.
        /// </summary>
        public static void HomePicture(long postId, string homePicture)
        {
            NPDataTable npdt = NPDataTable.Import(CmsPostDao.SelectByPostId("Picture", postId, ""));
            CmsPostData cmsManagerData = npdt.ConvertRow<CmsPostData>();
            cmsManagerData.HomePicture = homePicture;
            cmsManagerData.ShowHome = "1";
            CmsPostDao.Update(cmsManagerData);
        }

        /// <summary>
        /// Fills each listed column from data through named parameters; PostId, PostStatus and
        /// HasPicture are not in the column list, so the table itself supplies them and data.PostId
        /// is not sent.
        /// </summary>
        public static void Insert(CmsPostData data)
        {
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                SqlBuilder dbSql = new SqlBuilder();
                dbSql.Add("insert into CmsPost (");
                dbSql.Add("PostType ");
                dbSql.Add(", PostTitle ");
                dbSql.Add(", PostTime ");
                dbSql.Add(", AttachmentId ");
                dbSql.Add(", ShowType ");
                dbSql.Add(", ViewerType ");
                dbSql.Add(", HomePicture ");
                dbSql.Add(", HeadLine ");
                dbSql.Add(", ShowHome ");
                dbSql.Add(", AttachName ");
                dbSql.Add(", PostContent ");
                dbSql.Add(", UserId ");
                dbSql.Add(", UserName ");
                dbSql.Add(", DeptName)");
                dbSql.Add("values (");
                dbSql.Add("@PostType");
                dbSql.Add(", @PostTitle");
                dbSql.Add(", @PostTime");
                dbSql.Add(", @AttachmentId");
                dbSql.Add(", @ShowType");
                dbSql.Add(", @ViewerType");
                dbSql.Add(", @HomePicture");
                dbSql.Add(", @HeadLine");
                dbSql.Add(", @ShowHome");
                dbSql.Add(", @AttachName");
                dbSql.Add(", @PostContent");
                dbSql.Add(", @UserId");
                dbSql.Add(", @UserName");
                dbSql.Add(", @DeptName)");
                conn.Query(dbSql.ToString(), new
                {
                    PostType = data.PostType,
                    PostTitle = data.PostTitle,
                    PostTime = data.PostTime,
                    AttachmentId = data.AttachmentId,
                    ShowType = data.ShowType,
                    ViewerType = data.ViewerType,
                    HomePicture = data.HomePicture,
                    HeadLine = data.HeadLine,
                    ShowHome = data.ShowHome,
                    AttachName = data.AttachName,
                    PostContent = data.PostContent,
                    UserId = data.UserId,
                    UserName = data.UserName,
                    DeptName = data.DeptName
                });
            }
        }

        public static void Update(CmsPostData data)
        {
            // Inside this class the simple name Update means this method, so the type is reached
            // through the UpdateInfo alias.
            UpdateInfo updateInfo = UpdateInfo.NewUpdate();
            // HasPicture is left out of the generated statement, so whatever value the object
            // carries for it is never written to CmsPost.
            updateInfo.IgnoreField.Add("HasPicture");
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                // The statement is keyed on PostId, so data.PostId must name an existing row; a
                // PostId matching no row changes nothing.
                string sql = updateInfo.GetUpdateSql("CmsPost", "PostId", data);
                conn.Query(sql);
            }
        }

        public static void Delete(string postType, long postId)
        {
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                // Both PostType and PostId must match, so a correct id paired with the wrong type
                // deletes nothing.
                string sql = "delete from CmsPost where PostType = @PostType and PostId = @PostId";
                conn.Query(sql, new
                {
                    PostType = postType,
                    PostId = postId
                });
            }
        }

        /// <summary>
        /// 查询指定信息
        /// </summary>
        /// <param name="postType"></param>
        /// <returns></returns>
        public static DataTable SelectByPostId(string postType, long postId, string userId)
        {
            // Adds a PostImages column computed by dbo.GetPostImages for each row and keeps only
            // rows with PostStatus 1; postType goes through SqlQuotes, while postId, a long, is
            // written as digits.
            string sql = "select *,[dbo].[GetPostImages](PostId) PostImages from [CmsPost] where PostType =" + postType.SqlQuotes() + " and PostId =" + postId + " and PostStatus = 1";
            return SqlServerProvider.GetDataTable(sql);
        }

        public static CmsPostData GetByPostId(string postType, long postId, string userId)
        {
            // Converts the table from SelectByPostId with ConvertRow, so the PostStatus 1 filter
            // applies here too.
            return CmsPostDao.SelectByPostId(postType, postId, userId).ConvertRow<CmsPostData>();
        }

        /// <summary>
        /// 查询指定信息
        /// </summary>
        /// <param name="postType"></param>
        /// <returns></returns>
        public static DataTable ManagerSelectByPostId(string postType, long postId)
        {
            // Same query as SelectByPostId without the PostStatus filter, so a post in any status
            // is returned.
            string sql = "select *,[dbo].[GetPostImages](PostId) PostImages from [CmsPost] where PostType =" + postType.SqlQuotes() + " and PostId =" + postId;
            return SqlServerProvider.GetDataTable(sql);
        }

        /// <summary>
        /// SQL Server form: runs SP_CmsPostManagerList and reads its result sets from one reader in
        /// order, the posts first and then the count set when isCountNumber is true.
        /// </summary>
        public static DataTable ManagerSelectPaged(string postType, long pageSize, long pageIndex, bool isCountNumber)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                string proc = "SP_CmsPostManagerList";
                DynamicParameters dynParams = new DynamicParameters(new
                {
                    _postType = postType,
                    _pageSize = pageSize,
                    _pageIndex = pageIndex,
                    _isCountNumber = isCountNumber
                });
                SqlCommand cmdSql = BrasatordbTool.GetStoredProcedureCommand(proc, dynParams);
                conn.Open();
                SqlDataReader dataReaderCmsPost = cmdSql.ExecuteReader();
                tableCmsPost = BrasatordbTool.ReadDataTable(dataReaderCmsPost);
                // The count set is read only after the post set has been consumed, since a data
                // reader moves forward through result sets one at a time.
                if (isCountNumber)
                {
                    if (dataReaderCmsPost.NextResult())
                    {
                        tableCount = BrasatordbTool.ReadDataTable(dataReaderCmsPost);
                    }
                    else
                    {
                        // When the procedure returns no second result set, a one-row Count table
                        // is built with an Int64 PostNumber of 0. For example, isCountNumber true
                        // with a single result set gives Count = {PostNumber: 0}, so a caller that
                        // asked for a count still gets one.
                        tableCount = new DataTable("Count");
                        tableCount.Columns.Add("PostNumber", Type.GetType("System.Int64"));
                        DataRow dr = tableCount.NewRow();
                        dr["PostNumber"] = 0;
                        tableCount.Rows.Add(dr);
                    }
                }
            }
            // The name "Post" is set before the table joins the set because the return statement
            // looks it up by that name.
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            // The Count table, when present, sits in the same set as the returned table, so it is
            // reached through that set rather than through the return value.
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }

        /// <summary>
        /// PostgreSQL form of ManagerSelectPaged: the procedure call returns a cursor name, and a
        /// second command fetches the rows from that cursor.
        /// </summary>
        public static DataTable ManagerSelectPagedPostgreSQL(string postType, long pageSize, long pageIndex, bool isCountNumber)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (Npgsql.NpgsqlConnection conn = OfficeParam.GetPostgreSQLConnection())
            {
                string proc = "SP_CmsPostManagerList";
                DynamicParameters dynParams = new DynamicParameters(new
                {
                    _postType = postType,
                    _pageSize = pageSize,
                    _pageIndex = pageIndex,
                    _isCountNumber = isCountNumber
                });
                Npgsql.NpgsqlCommand cmdSql = BrasatordbTool.GetStoredProcedureCommandPostgreSQLWithCursor(proc, dynParams);
                conn.Open();
                // PostgreSQL cursors returned by a function live only until the end of the
                // transaction that opened them. For that reason the call and both FETCH commands
                // run inside one transaction, which is committed after the last fetch.
                using (Npgsql.NpgsqlTransaction tran = conn.BeginTransaction())
                {
                    cmdSql.Connection = conn;
                    cmdSql.Transaction = tran;
                    // ExecuteScalar returns the name of the posts cursor; it is double-quoted in
                    // the FETCH so its exact case is kept.
                    string cursorName = Convert.ToString(cmdSql.ExecuteScalar());
                    Npgsql.NpgsqlCommand cmdFetchPost = new Npgsql.NpgsqlCommand("FETCH ALL IN \"" + cursorName + "\";", conn, tran);
                    using (var cursor = cmdFetchPost.ExecuteReader())
                    {
                        tableCmsPost = BrasatordbTool.ReadDataTable(cursor);
                    }
                    if (isCountNumber)
                    {
                        // The count comes from a cursor with the fixed name cursor2 rather than a
                        // name returned by the call; this path builds no zero-count table when the
                        // fetch yields nothing.
                        Npgsql.NpgsqlCommand cmdFetchCount = new Npgsql.NpgsqlCommand("FETCH ALL IN cursor2;", conn, tran);
                        using (var dataReaderCount = cmdFetchCount.ExecuteReader())
                        {
                            tableCount = BrasatordbTool.ReadDataTable(dataReaderCount);
                        }
                    }
                    tran.Commit();
                }
            }
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }

        /// <summary>
        /// MySQL form: the helper turns the procedure name and parameters into SQL text, which
        /// Dapper's ExecuteReader runs on the opened connection; the table read from it holds the
        /// posts.
        /// </summary>
        public static DataTable ManagerSelectPagedMySQL(string postType, long pageSize, long pageIndex, bool isCountNumber)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (MySqlConnector.MySqlConnection conn = OfficeParam.GetMySQLConnection())
            {
                string proc = "SP_CmsPostManagerList";
                var dynParams = new { _postType = postType, _pageSize = pageSize, _pageIndex = pageIndex, _isCountNumber = isCountNumber };
                string sql = BrasatordbTool.GetStoredProcedureCommandMySQLSQLWithCursor(proc, dynParams);
                conn.Open();
                var dataReader2 = conn.ExecuteReader(sql);
                tableCmsPost = BrasatordbTool.ReadDataTable(dataReader2);
                if (isCountNumber)
                {
                    // The count is a separate COUNT(*) query filtered by the same postType through
                    // a parameter, read into a one-row table.
                    MySqlConnector.MySqlCommand cmdFetchCount = new MySqlConnector.MySqlCommand("SELECT COUNT(*) FROM cmspost WHERE PostType = @PostType", conn);
                    cmdFetchCount.Parameters.AddWithValue("@PostType", postType);
                    var dataReaderCount = cmdFetchCount.ExecuteReader();
                    tableCount = BrasatordbTool.ReadDataTable(dataReaderCount);
                }
            }
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }

        /// <summary>
        /// Same flow as ManagerSelectPaged, but calls SP_CmsPostList and also passes userId to the
        /// procedure.
        /// </summary>
        public static DataTable SelectPaged(string postType, long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (SqlConnection conn = OfficeParam.GetConnection())
            {
                string proc = "SP_CmsPostList";
                DynamicParameters dynParams = new DynamicParameters(new
                {
                    _postType = postType,
                    _pageSize = pageSize,
                    _pageIndex = pageIndex,
                    _isCountNumber = isCountNumber,
                    _userId = userId
                });
                SqlCommand cmdSql = BrasatordbTool.GetStoredProcedureCommand(proc, dynParams);
                conn.Open();
                SqlDataReader dataReaderCmsPost = cmdSql.ExecuteReader();
                tableCmsPost = BrasatordbTool.ReadDataTable(dataReaderCmsPost);
                if (isCountNumber)
                {
                    // As in ManagerSelectPaged, a missing second result set becomes a one-row
                    // Count table with PostNumber 0.
                    if (dataReaderCmsPost.NextResult())
                    {
                        tableCount = BrasatordbTool.ReadDataTable(dataReaderCmsPost);
                    }
                    else
                    {
                        tableCount = new DataTable("Count");
                        tableCount.Columns.Add("PostNumber", Type.GetType("System.Int64"));
                        DataRow dr = tableCount.NewRow();
                        dr["PostNumber"] = 0;
                        tableCount.Rows.Add(dr);
                    }
                }
            }
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }

        /// <summary>
        /// PostgreSQL form of SelectPaged; the cursor and transaction handling matches
        /// ManagerSelectPagedPostgreSQL, with userId added to the procedure parameters.
        /// </summary>
        public static DataTable SelectPagedPostgreSQL(string postType, long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (Npgsql.NpgsqlConnection conn = OfficeParam.GetPostgreSQLConnection())
            {
                string proc = "SP_CmsPostList";
                DynamicParameters dynParams = new DynamicParameters(new
                {
                    _postType = postType,
                    _pageSize = pageSize,
                    _pageIndex = pageIndex,
                    _isCountNumber = isCountNumber,
                    _userId = userId
                });
                Npgsql.NpgsqlCommand cmdSql = BrasatordbTool.GetStoredProcedureCommandPostgreSQLWithCursor(proc, dynParams);
                conn.Open();
                using (Npgsql.NpgsqlTransaction tran = conn.BeginTransaction())
                {
                    cmdSql.Connection = conn;
                    cmdSql.Transaction = tran;
                    string cursorName = Convert.ToString(cmdSql.ExecuteScalar());
                    Npgsql.NpgsqlCommand cmdFetchPost = new Npgsql.NpgsqlCommand("FETCH ALL IN \"" + cursorName + "\";", conn, tran);
                    using (var cursor = cmdFetchPost.ExecuteReader())
                    {
                        tableCmsPost = BrasatordbTool.ReadDataTable(cursor);
                    }
                    if (isCountNumber)
                    {
                        // The count cursor is again read by the fixed name cursor2, inside the
                        // same transaction as the posts cursor.
                        Npgsql.NpgsqlCommand cmdFetchCount = new Npgsql.NpgsqlCommand("FETCH ALL IN cursor2;", conn, tran);
                        using (var dataReaderCount = cmdFetchCount.ExecuteReader())
                        {
                            tableCount = BrasatordbTool.ReadDataTable(dataReaderCount);
                        }
                    }
                    tran.Commit();
                }
            }
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }

        /// <summary>
        /// MySQL form of SelectPaged, built like ManagerSelectPagedMySQL with userId added to the
        /// parameters.
        /// </summary>
        public static DataTable SelectPagedMySQL(string postType, long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            DataTable tableCmsPost = null;
            DataTable tableCount = null;
            using (MySqlConnector.MySqlConnection conn = OfficeParam.GetMySQLConnection())
            {
                string proc = "SP_CmsPostList";
                var dynParams = new { _postType = postType, _pageSize = pageSize, _pageIndex = pageIndex, _isCountNumber = isCountNumber, _userId = userId };
                string sql = BrasatordbTool.GetStoredProcedureCommandMySQLSQLWithCursor(proc, dynParams);
                conn.Open();
                var dataReader2 = conn.ExecuteReader(sql);
                tableCmsPost = BrasatordbTool.ReadDataTable(dataReader2);
                if (isCountNumber)
                {
                    // The count here is a plain COUNT(*) over cmspost that takes no parameters.
                    MySqlConnector.MySqlCommand cmdFetchCount = new MySqlConnector.MySqlCommand("SELECT COUNT(*) FROM cmspost", conn);
                    var dataReaderCount = cmdFetchCount.ExecuteReader();
                    tableCount = BrasatordbTool.ReadDataTable(dataReaderCount);
                }
            }
            tableCmsPost.TableName = "Post";
            if (tableCount != null)
                tableCount.TableName = "Count";
            NPDataSet ds = new NPDataSet();
            ds.Tables.Add(tableCmsPost);
            if (tableCount != null)
                ds.Tables.Add(tableCount);
            return ds.Tables["Post"];
        }
    }
}
