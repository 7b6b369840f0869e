/*
 * Serves the work-plan pages: counting and listing the plans a user may see, reading plan logs and
 * the latest progress, writing progress logs, and managing a plan's attachment id. Each Plan
 * instance is bound to one user. The four-argument GetTotalItem stores the search filters in
 * fields, and later GetTotalItem and GetPlan calls on the same instance build their WHERE clause
 * from those fields, so a count and its pages match only when both come from one instance.
 * Visibility and membership are decided by the database functions org_plan_visible and
 * org_plan_member, which receive the user id as text.
 */
using System.Globalization;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.Data.SqlClient;

namespace ExpressOA
{
    /// <summary>
    /// 工作计划：经 OfficePlanDao、PlanLogDao 写入表 org_plan、org_plan_log；读取视图 office_plan、office_plan_log 的 f 前缀列。
    /// 用户看到的计划为其创建、负责、参与或主管的计划与本部门的计划（org_plan_visible）；写进度与附件的是计划成员（org_plan_member）
    /// </summary>
    public class Plan
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 查询条件（GetTotalItem 记下，其后的 GetPlan 沿用）
        /// </summary>
        private string _name = "", _content = "", _beginDate = "", _endDate = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        public Plan(long userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// InvariantCulture keeps the id free of culture-specific formatting before it is sent as a
        /// string parameter.
        /// </summary>
        private string UserId => _userId.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Only the first result table is returned.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            // A null value becomes DBNull, so it is sent as SQL NULL. Every parameter built here
            // is typed as a string, including the numeric user id.
            return new SqlParameter(name, value ?? DBNull.Value) { DbType = DbType.String };
        }

        /// <summary>
        /// LIKE 的模式：包含该文字（原文或 HTML 编码后的文字）
        /// </summary>
        private static string Like(string text)
        {
            // The backslash is escaped first; otherwise the backslashes added for % and _ would be
            // doubled again. For example, 50%_a\b becomes %50\%\_a\\b%.
            return "%" + text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
        }

        /// <summary>
        /// 当前用户看得到的计划，加查询条件（标题、内容包含的文字，创建日期的起止日）
        /// </summary>
        private string Where(List<SqlParameter> parameters)
        {
            // Every filter is ANDed onto the visibility test, so filters only narrow the set the
            // user may already see.
            string where = " WHERE org_plan_visible(fid, @user_id)";
            parameters.Add(Param("@user_id", UserId));
            if (_name != "")
            {
                where += " AND (fname ILIKE @name OR fname ILIKE @name_html)";
                parameters.Add(Param("@name", Like(_name)));
                parameters.Add(Param("@name_html", Like(HttpUtility.HtmlEncode(_name))));
            }
            if (_content != "")
            {
                where += " AND (fcontent ILIKE @content OR fcontent ILIKE @content_html)";
                parameters.Add(Param("@content", Like(_content)));
                parameters.Add(Param("@content_html", Like(HttpUtility.HtmlEncode(_content))));
            }
            // A date that fails to parse under the invariant culture, including an empty string,
            // adds no condition.
            if (DateTime.TryParse(_beginDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtBegin))
            {
                where += " AND fcreatedate >= @begin_date";
                parameters.Add(new SqlParameter("@begin_date", dtBegin.Date) { DbType = DbType.DateTime2 });
            }
            if (DateTime.TryParse(_endDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtEnd))
            {
                where += " AND fcreatedate < @end_date";
                // The end bound is midnight after the end date and is exclusive, so the whole end
                // day is included: an end date of the 1st gives fcreatedate < the 2nd at 00:00.
                parameters.Add(new SqlParameter("@end_date", dtEnd.Date.AddDays(1)) { DbType = DbType.DateTime2 });
            }
            return where;
        }

        /// <summary>
        /// 计划总数
        /// </summary>
        public long GetTotalItem()
        {
            // This uses the filters last stored by the four-argument overload, or no filters on a
            // fresh instance.
            List<SqlParameter> parameters = new List<SqlParameter>();
            return Convert.ToInt64(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM office_plan" + Where(parameters), parameters.ToArray()));
        }

        /// <summary>
        /// 符合查询条件的计划总数；条件为其后的 GetPlan 沿用
        /// </summary>
        public long GetTotalItem(string name, string content, string beginDate, string endDate)
        {
            // Nulls become "" and all values are trimmed, so Where only needs to test for "".
            _name = (name ?? "").Trim();
            _content = (content ?? "").Trim();
            _beginDate = (beginDate ?? "").Trim();
            _endDate = (endDate ?? "").Trim();
            return GetTotalItem();
        }

        /// <summary>
        /// 一页计划（新的在前）：offset 为跳过的条数
        /// </summary>
        public DataTable GetPlan(int pageSize, long offset)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string where = Where(parameters);
            parameters.Add(new SqlParameter("@page_size", pageSize));
            // A negative offset is raised to 0; pageSize is passed as given.
            parameters.Add(new SqlParameter("@offset", Math.Max(offset, 0)));
            // fid breaks ties between plans created at the same moment, so consecutive pages
            // neither repeat nor skip rows.
            return Query("SELECT * FROM office_plan" + where + " ORDER BY fcreatedate DESC, fid DESC LIMIT @page_size OFFSET @offset", parameters.ToArray());
        }

        /// <summary>
        /// 计划最近一次日志报告的进度（列 fcontext）
        /// </summary>
        public DataTable GetPlanProgress(decimal planId)
        {
            // The progress column is aliased to fcontext for the caller. This query requires
            // visibility, not membership, and returns an empty table when the plan has no log yet.
            return Query("SELECT fprogress AS fcontext FROM office_plan_log WHERE fplanid = @plan_id AND org_plan_visible(fplanid, @user_id)" +
                " ORDER BY fcreatedate DESC, fid DESC LIMIT 1", new SqlParameter("@plan_id", (long)planId), Param("@user_id", UserId));
        }

        /// <summary>
        /// 进度的选项（完成百分数，100 由页面另加为“完成”）
        /// </summary>
        public IEnumerable<string> GetProgress()
        {
            // This yields "0", "10", … "90": ten values, with no 100.
            return Enumerable.Range(0, 10).Select(i => (i * 10).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 计划（当前用户为其成员时一行）
        /// </summary>
        public DataTable GetCurrent(long planId)
        {
            // Membership is checked in SQL, so a non-member gets an empty table; UpdateAttachment
            // and AddAttachment treat that as a refusal.
            return Query("SELECT * FROM office_plan WHERE fid = @plan_id AND org_plan_member(fid, @user_id)", new SqlParameter("@plan_id", planId), Param("@user_id", UserId));
        }

        /// <summary>
        /// 计划的日志（新的在前），当前用户为计划成员时
        /// </summary>
        public DataTable GetPlanLog(long planId, int limit, int offset)
        {
            return Query("SELECT * FROM office_plan_log WHERE fplanid = @plan_id AND org_plan_member(fplanid, @user_id) ORDER BY fcreatedate DESC, fid DESC LIMIT @limit OFFSET @offset",
                new SqlParameter("@plan_id", planId), Param("@user_id", UserId), new SqlParameter("@limit", limit), new SqlParameter("@offset", Math.Max(offset, 0)));
        }

        /// <summary>
        /// 计划的日志数
        /// </summary>
        public long GetTotalLogs(long planId)
        {
            return Convert.ToInt64(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM office_plan_log WHERE fplanid = @plan_id AND org_plan_member(fplanid, @user_id)", new SqlParameter("@plan_id", planId), Param("@user_id", UserId)));
        }

        /// <summary>
        /// 写进度日志（计划成员；进度为 0 到 100 的百分数，即为计划的完成进度）；返回是否写入
        /// </summary>
        public bool Log(long planId, long userId, int progress, string content)
        {
            string strUserId = userId.ToString(CultureInfo.InvariantCulture);
            // Membership is checked for the userId argument, not the instance's user. Because of
            // short-circuiting, progress outside 0–100 is rejected before any query runs.
            if (progress < 0 || progress > 100 || Query("SELECT 1 WHERE org_plan_member(@plan_id, @user_id)", new SqlParameter("@plan_id", planId), Param("@user_id", strUserId)).Rows.Count == 0)
            {
                return false;
            }
            // Progress is stored as text, and the log time is the server's local time.
            PlanLogDao.Insert(new PlanLogData { PlanId = planId, LogTime = DateTime.Now, Progress = progress.ToString(CultureInfo.InvariantCulture), LogContent = content, LogUserId = strUserId });
            return true;
        }

        /// <summary>
        /// 计划的附件编号改为 attachment（与原编号相同时不变）：当前用户须为计划成员，原编号下没有文件，新编号下没有别人的文件，也不是别的计划的附件编号
        /// </summary>
        public bool UpdateAttachment(long planId, string attachment, string size)
        {
            DataTable dtbPlan = GetCurrent(planId);
            if (dtbPlan.Rows.Count == 0)
            {
                return false;
            }
            // Convert.ToString turns DBNull into "", so a plan without an attachment id gives "".
            string strCurrent = Convert.ToString(dtbPlan.Rows[0]["fattachment"]);
            // An empty new id, or the id already stored, counts as success with nothing written.
            if (string.IsNullOrEmpty(attachment) || attachment == strCurrent)
            {
                return true;
            }
            // The file-ownership check needs the login name from org_user.user_id, not the numeric
            // id this instance holds.
            string strLoginId = Convert.ToString(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT user_id FROM org_user WHERE id = @id", new SqlParameter("@id", _userId)));
            // The checks short-circuit in order: existing files under the current id, then whether
            // the new id is free for this login, and only then the query for another plan that
            // already uses the new id.
            if ((strCurrent != "" && OfficeFilesDao.ExistsAttachmentId(strCurrent)) || !Base.Attachment.IsFreeFor(attachment, strLoginId)
                || Query("SELECT 1 FROM org_plan WHERE attachment_id = @attachment_id AND plan_id <> @plan_id", Param("@attachment_id", attachment), new SqlParameter("@plan_id", planId)).Rows.Count > 0)
            {
                return false;
            }
            OfficePlanDao.UpdateFileAttachmentId(planId, attachment);
            return true;
        }

        /// <summary>
        /// 把页面保存在网站目录或对象存储中的附件（Attachment.GetAttachmentSaveString）取入计划的附件编号下（attachment 为空时为计划原有的编号）
        /// </summary>
        public bool AddAttachment(long planId, string attachment, string saveString)
        {
            DataTable dtbPlan = GetCurrent(planId);
            if (dtbPlan.Rows.Count == 0)
            {
                return false;
            }
            // The id falls back to the plan's stored id; when both are empty, a new unique path is
            // generated.
            string strAttachmentId = string.IsNullOrEmpty(attachment) ? Convert.ToString(dtbPlan.Rows[0]["fattachment"]) : attachment;
            if (string.IsNullOrEmpty(strAttachmentId))
            {
                OfficeStorage.GenerateUniquePath(out strAttachmentId);
            }
            // Going through UpdateAttachment applies the same membership and ownership rules. An
            // unchanged id passes without a write, and the empty size argument plays no part in
            // it.
            if (!UpdateAttachment(planId, strAttachmentId, ""))
            {
                return false;
            }
            // Files are added only after the plan's attachment id has been settled.
            Base.Attachment.AddSavedFiles(strAttachmentId, "plan", Base.Sys.GetStorage(), saveString);
            return true;
        }

        /// <summary>
        /// 新建计划（创建人为当前用户；leader 为团队领导人；guid 为计划最初的附件编号）；返回计划编号
        /// </summary>
        public long Add(string name, int status, int completedPercent, string toId, string participatorId, string managerId, string content, string leader, Guid guid)
        {
            // completedPercent is clamped, so 150 becomes 100 and -5 becomes 0. The guid is stored
            // in "N" format: 32 hex digits without hyphens.
            OfficePlanData data = new OfficePlanData
            {
                Name = name, Status = status, CompletedPercent = Math.Clamp(completedPercent, 0, 100), ToId = toId, Participator = participatorId, Manager = managerId,
                PlanContent = content, Leader = leader, AttachmentId = guid.ToString("N"), Creator = UserId, CreateDate = DateTime.Now
            };
            OfficePlanDao.Insert(data);
            // PlanId is read back from data after the insert.
            return data.PlanId;
        }
    }
}
