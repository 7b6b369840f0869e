using System.Text;
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;

namespace ZalvaDex.Common
{
    /// <summary>
    /// 内容管理页面的数据库访问：页面拼好的 SQL 经 SqlHelper 执行。执行前展开占位符：
    /// $userGid$ 当前用户编号，$ID$ / $GID$ 新的 guid，$RIGHTS$ 在 UseJdgeRight 时为当前用户可读文章的 WHERE 条件。
    /// </summary>
    public class dbconn
    {
        private readonly string strConnection;

        public dbconn(string strConnection)
        {
            this.strConnection = strConnection;
        }

        /// <summary>
        /// 下一条语句中的 $RIGHTS$ 按当前用户的权限展开
        /// </summary>
        public bool UseJdgeRight { get; set; }

        private string Expand(string strSql)
        {
            string strRights = "";
            if (UseJdgeRight)
            {
                string strCondition = Jdge.RightsCondition();
                strRights = strCondition == "" ? "" : "WHERE " + strCondition;
                // The flag resets after one use, even for admins, so only the next statement gets
                // rights. For admins $RIGHTS$ becomes "", so it must sit where an absent WHERE is
                // valid.
                UseJdgeRight = false;
            }
            // $userGid$ is escaped because it comes from a cookie.
            strSql = strSql.Replace("$RIGHTS$", strRights).Replace("$userGid$", Common.ToSafeSQL(GVariable.CurUserGid));
            // Each occurrence gets its own guid, so two $ID$ in one statement differ.
            strSql = Regex.Replace(strSql, @"\$(ID|GID)\$", m => Guid.NewGuid().ToString());
            return strSql;
        }

        public DataTable GetDataTable(string strSql)
        {
            // Only the first result table is returned.
            return SqlHelper.ExecuteDataset(strConnection, CommandType.Text, Expand(strSql)).Tables[0];
        }

        /// <summary>
        /// 执行语句（可为分号隔开的多条）
        /// </summary>
        public void ExecuteNonQuery(string strSql)
        {
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, Expand(strSql));
        }

        /// <summary>
        /// 第一行第一列；没有记录时为 "$EOF"
        /// </summary>
        public string GetFieldValue(string strSql)
        {
            DataTable dtb = GetDataTable(strSql);
            // "$EOF" tells "no row" apart from a NULL first column, which Convert.ToString turns
            // into "".
            return dtb.Rows.Count == 0 ? "$EOF" : Convert.ToString(dtb.Rows[0][0]);
        }

        /// <summary>
        /// 查询结果的条数
        /// </summary>
        public long RecordCount(string strSql)
        {
            // The expanded statement becomes a subquery, so it cannot end with a semicolon, and
            // PostgreSQL needs the alias t.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(strConnection, CommandType.Text, "SELECT count(*) FROM (" + Expand(strSql) + ") t"));
        }

        /// <summary>
        /// 查询结果的一页（页码从 1 起，小于 1 作 1）；页码或每页条数为空时全部
        /// </summary>
        public DataTable GetPageDataTable(int? intPage, int? intSize, string strSql)
        {
            if (intPage.HasValue && intSize.HasValue && intSize.Value > 0)
                strSql += " LIMIT " + intSize.Value + " OFFSET " + (Math.Max(1, intPage.Value) - 1) * intSize.Value;
            return GetDataTable(strSql);
        }

        /// <summary>
        /// 审计日志：内容与执行的 SQL 记入系统日志
        /// </summary>
        public void SaveAuditLog(string strJson, string strSql)
        {
            // JSON and SQL are joined by a single space.
            SysLogger.Log(GVariable.CurUserGid, "CMS", strJson + " " + strSql);
        }

        /// <summary>
        /// 文件清单（"guid*文件名,..."）的 HTML：intMode 1 为下载清单，2 为编辑清单
        /// </summary>
        public string FormatFileList(string strFiles, int intMode)
        {
            return FormatFileList(strFiles, intMode, "", "");
        }

        public string FormatFileList(string strFiles, int intMode, string strSeparator, string strPrefix)
        {
            StringBuilder sb = new StringBuilder(strPrefix ?? "");
            // An entry without "*" shows its guid as the name; mode values other than 2 give the
            // download list.
            foreach (string strFile in (strFiles ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] strInfo = strFile.Split('*');
                string strName = System.Net.WebUtility.HtmlEncode(strInfo.Length > 1 ? strInfo[1] : strInfo[0]);
                sb.Append(intMode == 2 ? "<li data-fileguid=\"" + strInfo[0] + "\">" + strName + "</li>"
                    : "<li name=\"download-file\" data-fileguid=\"" + strInfo[0] + "\">" + strName + "</li>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 当前组织与用户可读的类别数
        /// </summary>
        public long CheckReadCmsSubtypeCount(emCmsType type, string strOrgId, string strUserGid, bool isAdmin)
        {
            // Admins count every row of the type without checking the lists.
            DataTable dtb = GetDataTable("SELECT allow_org_id, allow_user, forbidden_org_id, forbidden_user, manage_user FROM cms_type WHERE func_id = " + (int)type);
            return isAdmin ? dtb.Rows.Count : dtb.Rows.Cast<DataRow>().Count(r => Jdge.CurUserHasAuth(strOrgId, strUserGid, Convert.ToString(r["allow_org_id"]),
                Convert.ToString(r["allow_user"]), Convert.ToString(r["forbidden_org_id"]), Convert.ToString(r["forbidden_user"]), Convert.ToString(r["manage_user"])));
        }
    }
}
