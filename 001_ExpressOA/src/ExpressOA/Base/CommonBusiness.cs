/*
 * Static data helpers for office modules. They run page-built SQL text through SqlHelper on the
 * default or a named connection, page an already-fetched result in memory, and insert rows using
 * column types read from information_schema. They also return new row ids for the configured
 * database type. Other helpers move a user's temp uploads into a permanent attachment and display
 * or clear stored attachments through OfficeStorage, with the user taken from the request's
 * HostConfig. The storage and size settings are read from CoreBusiness on every access.
 */
using System.Globalization;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.Data.SqlClient;
using DbConfig = global::FlowCore.DbConfig;
using DbDataType = global::FlowCore.DbDataType;

namespace ExpressOA.Base
{
    /// <summary>
    /// 办公模块公用数据方法（经 SqlHelper 执行页面拼好的 SQL）
    /// </summary>
    public static class CommonBusiness
    {
        /// <summary>
        /// SQL 中的当前时间（页面直接拼入语句）
        /// </summary>
        public const string DbTime = "CURRENT_TIMESTAMP";

        /// <summary>
        /// 连接字符串：名称为空时用缺省连接
        /// </summary>
        private static string ConnectionString(string strConnection)
        {
            // An empty name uses the default connection string. A name with no configured
            // connection string also falls back to the default instead of failing.
            return string.IsNullOrEmpty(strConnection) ? DbConfig.ConnectionString : DbConfig.Configuration.GetConnectionString(strConnection) ?? DbConfig.ConnectionString;
        }

        public static DataTable SelectDataTable(string strSql)
        {
            // Runs on the default connection.
            return SelectDataTable(strSql, "");
        }

        public static DataTable SelectDataTable(string strSql, string strConnection)
        {
            // Returns only the first result table.
            return SqlHelper.ExecuteDataset(ConnectionString(strConnection), CommandType.Text, strSql).Tables[0];
        }

        /// <summary>
        /// 分页：lngRemaining 为本页起（含本页）剩余的行数，取其中前 lngPageSize 行
        /// </summary>
        public static DataTable SelectDataTable(long lngRemaining, long lngPageSize, string strSql, string strConnection)
        {
            // The whole query result is loaded before rows are copied. Clone gives the same
            // columns with no rows.
            DataTable dtbAll = SelectDataTable(strSql, strConnection);
            DataTable dtbPage = dtbAll.Clone();
            // Rows are counted from the end. With 25 rows, lngRemaining 15 and lngPageSize 10, the
            // start is 10 and rows 10–19 are taken. With lngRemaining 5, the start is 20 and only
            // rows 20–24 are taken, because the page is capped at the remaining count. A
            // lngRemaining above the row count starts at row 0.
            long lngStart = Math.Max(0, dtbAll.Rows.Count - lngRemaining);
            for (long i = lngStart; i < dtbAll.Rows.Count && i < lngStart + Math.Min(lngPageSize, lngRemaining); i++)
            {
                dtbPage.ImportRow(dtbAll.Rows[(int)i]);
            }
            return dtbPage;
        }

        /// <summary>
        /// 用户的内容列表（JSON 数组，键名取 strColumns）：intId 大于 0 时只取该条，isCreator 时只取本人所建
        /// </summary>
        public static void GatMessageList(int intId, string strUserId, string strColumns, string strTable, string strIdColumn, string strContentColumn, bool isCreator, ref string strResult, ref long lngCount)
        {
            // WHERE 1 = 1 lets each optional filter be appended with AND.
            string strSql = "SELECT " + strIdColumn + ", " + strContentColumn + " FROM " + strTable + " WHERE 1 = 1";
            List<SqlParameter> parameters = new();
            if (isCreator)
            {
                strSql += " AND creator = @creator";
                // A non-numeric user id filters on creator 0.
                parameters.Add(new SqlParameter("@creator", long.TryParse(strUserId, out long lngUserId) ? lngUserId : 0L));
            }
            if (intId > 0)
            {
                strSql += " AND " + strIdColumn + " = @id";
                // An intId of 0 or less returns all rows.
                parameters.Add(new SqlParameter("@id", intId));
            }
            // Newest ids come first.
            DataTable dtb = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql + " ORDER BY " + strIdColumn + " DESC", parameters.ToArray()).Tables[0];
            // strColumns must hold at least two comma-separated names. The first names the id
            // value and the second names the content; any further names are ignored.
            string[] keys = strColumns.Split(',');
            // Each row becomes an object with those two trimmed keys, and NULL content is
            // serialized as null. For example, strColumns "id, text" gives [{"id":5,"text":"hi"}].
            strResult = System.Text.Json.JsonSerializer.Serialize(dtb.Rows.Cast<DataRow>().Select(dr => new Dictionary<string, object> { [keys[0].Trim()] = dr[0], [keys[1].Trim()] = dr[1] == DBNull.Value ? null : dr[1] }));
            lngCount = dtb.Rows.Count;
        }

        /// <summary>
        /// SQL 字符串值转义（单引号）
        /// </summary>
        public static string FilterString(string strValue)
        {
            // Doubles each single quote, so it's becomes it''s. null becomes an empty string.
            return (strValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 执行插入语句，返回新行编号
        /// </summary>
        public static long ExecuteReturnId(string strSql)
        {
            // Chooses the last-identity function for the configured database: SCOPE_IDENTITY() on
            // SQL Server, LAST_INSERT_ID() on MySQL, and lastval() otherwise.
            string strLastId = DbConfig.GetDbDataType() switch { DbDataType.SqlServer => "SCOPE_IDENTITY()", DbDataType.MySQL => "LAST_INSERT_ID()", _ => "lastval()" };
            // Trailing spaces and semicolons are trimmed before "; SELECT …" is appended, so an
            // input ending in ';' does not leave an empty statement between the two.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql.TrimEnd().TrimEnd(';') + "; SELECT " + strLastId));
        }

        public static void Execute(string strSql)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, strSql);
        }

        public static void Execute(string strSql, string strConnection)
        {
            // Uses the named connection, falling back to the default.
            SqlHelper.ExecuteNonQuery(ConnectionString(strConnection), CommandType.Text, strSql);
        }

        /// <summary>
        /// 第一行；没有行时为 null
        /// </summary>
        public static DataRow SelectDataRow(string strSql)
        {
            DataTable dtb = SelectDataTable(strSql);
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 插入一行：strColumns 以逗号分隔，strValues 以分号分隔（最后一列的值可含分号），值 DbTime 为当前时间；返回新行编号
        /// </summary>
        public static long Insert(string strTable, string strColumns, string strValues)
        {
            // Column names are trimmed, and their order fixes which value goes to which column.
            string[] columns = strColumns.Split(',').Select(column => column.Trim()).ToArray();
            // Splitting into at most as many pieces as there are columns keeps semicolons inside
            // the last value. Columns "a,b,c" with values "1;x;y;z" give 1, x and "y;z".
            string[] values = strValues.Split(';', columns.Length);
            // Maps each column of the table in the current schema to its data type. The table name
            // is lower-cased and quote-escaped for this lookup.
            Dictionary<string, string> types = SelectDataTable("SELECT column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = '" + FilterString(strTable.ToLowerInvariant()) + "'")
                .Rows.Cast<DataRow>().ToDictionary(dr => Convert.ToString(dr["column_name"]), dr => Convert.ToString(dr["data_type"]));
            List<SqlParameter> parameters = new();
            List<string> placeholders = new();
            for (int i = 0; i < columns.Length; i++)
            {
                // When there are fewer values than columns, the remaining columns get empty
                // strings.
                string strValue = i < values.Length ? values[i] : "";
                // Columns not found in the schema are treated as text.
                string strType = types.TryGetValue(columns[i].ToLowerInvariant(), out string type) ? type : "text";
                // A value exactly equal to DbTime goes in as the SQL expression, not as a
                // parameter. Its parameter index is skipped, so names can be non-consecutive, such
                // as @p0 and @p2.
                if (strValue == DbTime)
                {
                    placeholders.Add(DbTime);
                    continue;
                }
                parameters.Add(new SqlParameter("@p" + i, strValue));
                // Text types take the string as it is; other types cast it, with NULLIF turning an
                // empty string into NULL. So an empty value for an integer column inserts NULL
                // instead of failing the cast.
                placeholders.Add(strType is "text" or "character varying" or "character" ? "@p" + i : "CAST(NULLIF(@p" + i + ", '') AS " + strType + ")");
            }
            // The new id comes from lastval() in the same batch.
            string strSql = "INSERT INTO " + strTable + " (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", placeholders) + "); SELECT lastval()";
            return Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql, parameters.ToArray()));
        }

        /// <summary>
        /// 调用全局过程 strProc(表名, 记录键, 用户编号)
        /// </summary>
        public static void ProcGlobal(string strTable, string strKey, string strProc, string strUserId)
        {
            // The procedure name is placed into the statement, and its three arguments are passed
            // as parameters in the order table, key, user.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "CALL " + strProc + "(@table, @key, @user)",
                new SqlParameter("@table", strTable), new SqlParameter("@key", strKey), new SqlParameter("@user", strUserId));
        }

        /// <summary>
        /// 附件存储的操作："Delete" 删除附件编码下的文件和记录，其它显示附件
        /// </summary>
        public static string DisplayStorage(string strAttachmentId, string strAction)
        {
            // Only the exact string "Delete" removes files. Any other action, including null,
            // displays the attachment.
            if (strAction == "Delete")
            {
                OfficeStorage.ClearupByAttachmendId(strAttachmentId);
                return "";
            }
            return DisplayAttachment(strAttachmentId);
        }

        /// <summary>
        /// 附件列表（以逗号分隔的附件编码），同时允许当前用户打开这些文件
        /// </summary>
        public static string DisplayAttachment(string strIds)
        {
            HostConfig hostConfig = new(ExpressOA.Code.Context.HttpContext);
            // Ids are split on commas and trimmed, and empty entries are dropped, so "a, ,b"
            // displays a and b. The markup for each id is concatenated with no separator.
            return string.Concat(strIds.Split(',').Select(strId => strId.Trim()).Where(strId => strId != "")
                .Select(strId => OfficeStorage.Display(hostConfig.UserId, strId, hostConfig.Culture)));
        }

        /// <summary>
        /// 是否使用对象存储（站点设置 Storage 为 "1"）
        /// </summary>
        public static bool AllowStorage => CoreBusiness.GetSiteSetting("Storage", "0") == "1";

        /// <summary>
        /// 单个附件的大小上限（字节；站点设置 attach_maxsize，缺省 100MB）
        /// </summary>
        public static long AttachMaxSize => long.TryParse(CoreBusiness.GetSiteSetting("attach_maxsize", ""), out long lngSize) && lngSize > 0 ? lngSize : 100L * 1024 * 1024;

        /// <summary>
        /// Human-readable form of AttachMaxSize, from OfficeStorage.FormatSize. The setting is read
        /// again on each access.
        /// </summary>
        public static string AttachMaxSizeName => OfficeStorage.FormatSize(AttachMaxSize);

        /// <summary>
        /// 把当前用户上传到临时编号下的文件存为一个附件，返回附件编码；没有文件时为空
        /// </summary>
        public static string MoveTempFiles(string strTempId, string strAttachType)
        {
            HostConfig hostConfig = new(ExpressOA.Code.Context.HttpContext);
            // An empty or invalid temp id yields no files. Otherwise only rows of type "temp"
            // uploaded by the current user count, so another user's temp id moves nothing.
            DataRow[] files = string.IsNullOrEmpty(strTempId) || !OfficeStorage.ValidateTempId(strTempId) ? Array.Empty<DataRow>()
                : OfficeFilesDao.SelectByAttachmentId(strTempId).Select().Where(dr => Convert.ToString(dr["attach_type"]) == "temp" && Convert.ToString(dr["user_id"]) == hostConfig.UserId).ToArray();
            // When no files match, no attachment is created.
            if (files.Length == 0)
            {
                return "";
            }
            // A new storage folder and its attachment id are created first, and the temp folder's
            // contents are then moved into it.
            string strPath = OfficeStorage.GenerateUniquePath(out string strAttachmentId);
            OfficeStorage.MoveFolder(OfficeStorage.GetTempPath(strTempId), strPath);
            foreach (DataRow dr in files)
            {
                // Each temp row is copied to a new row under the new attachment id and type,
                // keeping its name, content type and length.
                OfficeFilesDao.Insert(new OfficeFilesData
                {
                    AttachmentId = strAttachmentId, AttachType = strAttachType, Name = Convert.ToString(dr["name"]), ContentType = Convert.ToString(dr["content_type"]),
                    ContentLength = Convert.ToInt64(dr["content_length"]), UserId = hostConfig.UserId, UserName = hostConfig.UserName, DeptName = hostConfig.DeptName,
                    AddTime = DateTime.Now, AddIp = hostConfig.IpAddress
                });
            }
            // The temp id's rows are cleared only after the new rows have been written.
            OfficeFilesDao.Clearup(strTempId);
            return strAttachmentId;
        }
    }
}
