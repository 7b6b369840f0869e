/*
 * Shared pieces of the open flow API. Callers pass either a v2 signature checked by OpenWebAPI or
 * a v1 key checked by IApiKeyProvider, and the user must be an active org_user row. RunAction and
 * View wrap each operation: they time it, check caller, work and permission in that order, and run
 * it. ReturnCode becomes "01" only on success and stays "02" otherwise. Text, Int and Time turn
 * DataRow values into API fields and treat missing columns and NULL alike.
 */
using System.Diagnostics;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 流程开放接口的公共部分：调用方验证（v2 为 OpenWebAPI 的密钥与签名，v1 为 IApiKeyProvider 的 apiKey），
    /// 接口中的用户（userId 为 org_user.id，与流程中的人员相同），工作的查看/办理权限与结果代码（01 成功，02 失败）。
    /// 一切办理经流程引擎 WorkflowCore
    /// </summary>
    public static class FlowApi
    {
        /// <summary>
        /// Result codes written to ReturnCode by RunAction, View and FillRun.
        /// </summary>
        public const string Success = "01";
        public const string Failure = "02";

        /// <summary>
        /// 用户编号（org_user.id）对应的在职用户行（id, user_id, user_name, dept_id, dept_name）；没有时为 null
        /// </summary>
        public static DataRow GetUser(string userId)
        {
            // Non-numeric or blank ids give null without a query.
            if (!long.TryParse((userId ?? "").Trim(), out long id))
                return null;
            // Only active users (user_status 0) are found. The department is a LEFT JOIN, so
            // dept_name may be NULL.
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT u.id, u.user_id, u.user_name, u.dept_id, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE u.id = @id AND u.user_status = 0",
                new Microsoft.Data.SqlClient.SqlParameter("@id", id)).Tables[0];
            return dtb.Rows.Count == 1 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// v2 调用：签名正确且 userId 为在职用户；否则 error 为原因（签名错误时应答 401）
        /// </summary>
        public static bool Authorize(HttpContext context, string userId, out string error)
        {
            error = "";
            // A signature failure sets 401 and leaves OpenWebAPI's reason in error. An unknown
            // user leaves the status code unchanged.
            if (!new OpenWebAPI().ValidateRequest(context, ref error))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return false;
            }
            if (GetUser(userId) == null)
            {
                error = "The user does not exist.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 不带用户的 v2 调用（流程定义、附件）：只验证密钥与签名
        /// </summary>
        public static bool AuthorizeCaller(HttpContext context, out string error)
        {
            // Runs the same signature check without a user and answers 401 on failure.
            error = "";
            if (new OpenWebAPI().ValidateRequest(context, ref error))
                return true;
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return false;
        }

        /// <summary>
        /// Returns the first table of the result set.
        /// </summary>
        public static DataTable Query(string sql, params Microsoft.Data.SqlClient.SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// v1 调用：apiKey 经 IApiKeyProvider 对应到用户；userId 为空时即该用户，不为空时须为该用户
        /// </summary>
        public static bool AuthorizeV1(HttpContext context, string apiKey, ref string userId, out string error)
        {
            error = "";
            // A missing provider is treated like a wrong key.
            IApiKeyProvider provider = context.RequestServices.GetService(typeof(IApiKeyProvider)) as IApiKeyProvider;
            long keyUserId = provider?.GetUserIdForKey(apiKey) ?? 0;
            if (keyUserId == 0)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                error = "The apiKey is wrong.";
                return false;
            }
            // A blank userId is filled in with the key's owner and passed back through ref. For
            // example, a key of user 42 with "" makes userId "42".
            if (string.IsNullOrWhiteSpace(userId))
                userId = keyUserId.ToString();
            // Otherwise the trimmed userId must equal the key's owner and still be active, else
            // the call gets 403.
            if (userId.Trim() != keyUserId.ToString() || GetUser(userId) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                error = "The apiKey does not belong to the user.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Elapsed milliseconds as text, for TotalMilliseconds.
        /// </summary>
        public static string Milliseconds(Stopwatch watch)
        {
            return watch.ElapsedMilliseconds.ToString();
        }

        public static string Text(DataRow row, string column)
        {
            // A missing column or NULL gives null.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
        }

        public static int Int(DataRow row, string column)
        {
            // Goes through the text form, so a missing column, NULL or a non-integer such as "3.5"
            // gives 0.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value && int.TryParse(Convert.ToString(row[column]), out int value) ? value : 0;
        }

        public static DateTime? Time(DataRow row, string column)
        {
            // A missing column or NULL gives null; any other value must convert to DateTime.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToDateTime(row[column]) : null;
        }

        /// <summary>
        /// 工作的一行（连同流程名称、类型、表单、创建人与部门）；没有或在回收站时为 null
        /// </summary>
        public static DataRow GetRun(long runId)
        {
            // The flow type is an inner join, so a run whose flow type row is gone is not found.
            // Forms and creator are LEFT JOINs and may be NULL. begin_user is matched against the
            // user id as text, and rows with delete_flag other than 0 are excluded.
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT r.*, t.flow_name, t.flow_type, t.docx_split_print, t.pdf_split_print, f1.form_name, f2.form_name AS form_name2, f3.form_name AS form_name3,"
                + " u.user_name AS begin_user_name, d.dept_name AS begin_dept_name FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id"
                + " LEFT JOIN org_flow_form f1 ON f1.form_id = t.form_id LEFT JOIN org_flow_form f2 ON f2.form_id = t.form_id2 LEFT JOIN org_flow_form f3 ON f3.form_id = t.form_id3"
                + " LEFT JOIN org_user u ON u.id::text = r.begin_user LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE r.run_id = @run_id AND r.delete_flag = 0",
                new Microsoft.Data.SqlClient.SqlParameter("@run_id", runId)).Tables[0];
            // Anything other than exactly one row gives null.
            return dtb.Rows.Count == 1 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 工作行转为接口的工作项
        /// </summary>
        public static FlowRunBase ToRunBase(DataRow row)
        {
            // Status is 1 once end_time is set, else 0. Missing columns become null or 0 through
            // Text, Int and Time.
            return new FlowRunBase
            {
                WorkflowId = Convert.ToInt64(row["run_id"]), WorkflowName = Text(row, "run_name"), BeginUser = Text(row, "begin_user"),
                BeginUserName = Text(row, "begin_user_name"), BeginDeptName = Text(row, "begin_dept_name"), FlowId = Int(row, "flow_id"),
                FlowName = Text(row, "flow_name"), FlowType = Int(row, "flow_type"), RunTime = Time(row, "create_time"),
                Status = Time(row, "end_time") == null ? 0 : 1
            };
        }

        /// <summary>
        /// 用户当前办理的步骤：WorkflowRunInfo 接收该工作（首次打开时置为办理中）；不是经办人时 IsOp 为 false
        /// </summary>
        public static WorkflowRunInfo Receive(long runId, string userId)
        {
            // The work and user pair is passed unchanged to WorkflowRunInfo, whose IsOp tells
            // whether the user handles the current step.
            return new WorkflowRunInfo(runId, userId);
        }

        /// <summary>
        /// 流程办理（转交、委托、结束）的公共步骤：验证调用、工作存在、用户是当前步骤的经办人，然后执行 action；
        /// action 返回错误信息（空为成功）
        /// </summary>
        public static FlowRunActionResult RunAction(HttpContext context, long workflowId, string userId, Func<WorkflowRunInfo, string> action)
        {
            Stopwatch watch = Stopwatch.StartNew();
            FlowRunActionResult result = new FlowRunActionResult { ReturnCode = Failure, WorkflowId = workflowId };
            // The checks run in order and stop at the first failure; each failure leaves
            // ReturnCode at Failure with a reason.
            if (!Authorize(context, userId, out string error))
            {
                result.ErrorMessage = error;
            }
            else if (GetRun(workflowId) is not DataRow run)
            {
                result.IsExist = false;
                result.ErrorMessage = "The workflow does not exist.";
            }
            else
            {
                result.WorkflowName = Text(run, "run_name");
                // userId cannot be null here, because Authorize rejects a null id through GetUser.
                WorkflowRunInfo info = Receive(workflowId, userId.Trim());
                // action runs only for a current handler, and any non-empty message it returns
                // counts as a failure.
                result.ErrorMessage = !info.IsOp ? "The user is not handling this workflow." : action(info);
                if (string.IsNullOrEmpty(result.ErrorMessage))
                    result.ReturnCode = Success;
            }
            // Timing is recorded on every path, success or failure.
            result.TotalMilliseconds = Milliseconds(watch);
            return result;
        }

        /// <summary>
        /// 用户的待办工作（引擎 List：用户为当前经办人、尚未会签完毕的步骤）
        /// </summary>
        public static List<FlowToDo> ToDoList(string userId, string culture)
        {
            // userId is trimmed before the engine query. PrcsId and FlowPrcs both come from
            // prcs_id, and NowTime is the server's local time.
            return WorkflowCore.List(userId.Trim(), culture).AsEnumerable().Select(dr => new FlowToDo
            {
                WorkflowId = Convert.ToInt64(dr["run_id"]), WorkflowName = Text(dr, "run_name"), FlowId = Int(dr, "flow_id"), FlowName = Text(dr, "flow_name"), FlowType = Int(dr, "flow_type"),
                BeginUser = Text(dr, "begin_user"), BeginUserName = Text(dr, "begin_user_name"), PrcsId = Int(dr, "prcs_id"), FlowPrcs = Int(dr, "prcs_id"),
                PrcsName = Text(dr, "prcs_name"), PrcsFlag = Int(dr, "prcs_flag"), HostFlag = Int(dr, "host_flag"), TimeOut = Int(dr, "time_out"),
                PrcsTime = Text(dr, "receive_time"), NowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Execute = "办理", ExecuteTitle = "办理", ExecuteURL = "/flow/list/get?id=" + dr["run_id"]
            }).ToList();
        }

        /// <summary>
        /// 用户最近经办的工作（strId 为最小工作编号：0、空或非数字为全部）
        /// </summary>
        public static List<FlowRunBase> RecentList(string userId, string strId)
        {
            // A non-numeric strId such as "abc" becomes 0, which lists everything.
            return WorkflowCore.Recent(userId.Trim(), "", long.TryParse(strId, out long minRunId) ? minRunId : 0).AsEnumerable().Select(ToRunBase).ToList();
        }

        /// <summary>
        /// 工作的基本信息填入 result（FlowQueryRunResult 与 V1 同名成员）；用户须能查看该工作
        /// </summary>
        public static void FillRun(dynamic result, long workflowId, string userId)
        {
            // result is dynamic, so each member is looked up at run time and a missing member
            // throws.
            DataRow run = GetRun(workflowId);
            result.IsExist = run != null;
            // On failure ReturnCode is not touched, so it keeps whatever the caller set.
            if (run == null)
            {
                result.ErrorMessage = "The workflow does not exist.";
                return;
            }
            // View permission is checked with the trimmed id only after existence, so a missing
            // work reports IsExist false first.
            result.IsHaveViewOrPrintPermissions = WorkflowCore.IsView(workflowId, userId.Trim());
            if (!result.IsHaveViewOrPrintPermissions)
            {
                result.ErrorMessage = "The user may not view this workflow.";
                return;
            }
            result.ReturnCode = Success;
            result.WorkflowId = workflowId;
            result.WorkflowName = Text(run, "run_name");
            // A missing or NULL counter reads as 0.
            result.AutoCounter = Convert.ToInt64(Int(run, "auto_counter"));
            result.FlowId = Int(run, "flow_id");
            result.FlowName = Text(run, "flow_name");
            result.FlowType = Int(run, "flow_type");
            result.FormName = Text(run, "form_name");
            result.FormName2 = Text(run, "form_name2");
            result.FormName3 = Text(run, "form_name3");
            result.BeginUser = Text(run, "begin_user");
            result.BeginUserName = Text(run, "begin_user_name");
            result.BeginDeptName = Text(run, "begin_dept_name");
            // create_time is converted directly and must be present; end_time may be NULL.
            result.RunTime = Convert.ToDateTime(run["create_time"]);
            result.EndTime = Time(run, "end_time");
            result.RunIp = Text(run, "run_ip");
            result.AttachmentId = Text(run, "attachment_id");
            // Status follows EndTime: 0 while the work is running, 1 once it has ended.
            result.Status = result.EndTime == null ? 0 : 1;
            result.DelFlag = Int(run, "delete_flag");
            result.TeamId = Convert.ToInt64(Int(run, "team_id"));
            result.ArchiveTime = Time(run, "archive_time");
            // The split-print flags are true only when the column holds 1.
            result.DocxSplitPrint = Int(run, "docx_split_print") == 1;
            result.PdfSplitPrint = Int(run, "pdf_split_print") == 1;
        }

        /// <summary>
        /// 查看一件工作的公共步骤：验证调用、工作存在、用户能查看；然后 fill 填入内容
        /// </summary>
        public static T View<T>(HttpContext context, long workflowId, string userId, T result, Action<DataRow> fill) where T : class
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Members of T are set through dynamic. T must expose ReturnCode, WorkflowId,
            // ErrorMessage and TotalMilliseconds, and also IsExist, IsHaveViewOrPrintPermissions
            // and WorkflowName on the paths that use them.
            dynamic r = result;
            r.ReturnCode = Failure;
            r.WorkflowId = workflowId;
            if (!Authorize(context, userId, out string error))
            {
                r.ErrorMessage = error;
            }
            else if (GetRun(workflowId) is not DataRow run)
            {
                r.IsExist = false;
                r.ErrorMessage = "The workflow does not exist.";
            }
            else if (!WorkflowCore.IsView(workflowId, userId.Trim()))
            {
                r.IsHaveViewOrPrintPermissions = false;
                r.ErrorMessage = "The user may not view this workflow.";
            }
            else
            {
                r.WorkflowName = Text(run, "run_name");
                fill(run);
                // Success is set only after fill returns; an exception in fill propagates without
                // timing.
                r.ReturnCode = Success;
            }
            r.TotalMilliseconds = Milliseconds(watch);
            return result;
        }

        /// <summary>
        /// 工作的表单数据（每个表单字段一项，连同字段名称）
        /// </summary>
        public static List<FlowRunDataItem> RunData(long workflowId, DataRow run)
        {
            // Field names come from every form's model. TryAdd keeps the first form's name when a
            // code appears in several forms.
            Dictionary<string, string> names = new Dictionary<string, string>();
            DataTable dtbForms = WorkflowCore.Forms(workflowId);
            foreach (DataRow form in dtbForms.Rows)
                foreach (var field in ExpressOA.Code.FlowFormItems.Parse(Convert.ToString(form["form_model"])))
                    names.TryAdd(field.Code, field.Name);
            // One item is built per stored data row of the work. DataId is 0 when the table has no
            // id column, and ItemName is null for a code that no form defines.
            return FlowRunDataDao.SelectByRunId(workflowId).AsEnumerable().Select(dr => new FlowRunDataItem
            {
                WorkflowId = workflowId, DataId = dr.Table.Columns.Contains("id") ? Convert.ToInt64(dr["id"]) : 0, ItemId = Text(dr, "item_id"), ItemData = Text(dr, "item_data"),
                ItemName = names.GetValueOrDefault(Text(dr, "item_id") ?? "")
            }).ToList();
        }

        /// <summary>
        /// 把 urls 各地址的文件下载为流程附件（同 flow/list/get 的上传：每个文件在以其编号命名的目录中，登记于附件编号 attachmentId 下，
        /// 禁止的扩展名不收）；返回各文件编号与下载失败的原因
        /// </summary>
        public static async Task<(List<string>, string)> SaveFilesAsync(HttpContext context, IEnumerable<string> urls, string attachmentId, string attachType, string userId)
        {
            List<string> guids = new List<string>();
            // Null or empty urls return at once without touching the disk.
            if (urls == null || !urls.Any())
                return (guids, "");
            // Each call downloads into its own temp folder, which is deleted at the end together
            // with any skipped files.
            string temp = Path.Combine(Path.GetTempPath(), "flowapi_" + Guid.NewGuid().ToString("N"));
            (List<string> files, string error) = await OpenWebAPI.DownloadFilesAsync(urls, temp, context);
            DataRow user = GetUser(userId);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                // The extension is wrapped in "|" signs, so only a whole entry of the deny list
                // matches. Path.GetExtension includes the leading dot.
                if (("|" + FileNameFilter.FileDenyExt + "|").Contains("|" + Path.GetExtension(name).ToLowerInvariant() + "|"))
                    continue;
                if (!new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(name, out string contentType))
                    contentType = "application/octet-stream";
                // AddIp is the caller's connecting address as reported by LoginManager.
                FlowFilesData data = new FlowFilesData
                {
                    AttachmentId = attachmentId, AttachType = attachType, Name = name, UserId = userId, UserName = Text(user, "user_name"), DeptName = Text(user, "dept_name"),
                    AddTime = DateTime.Now, AddIp = new LoginManager().GetRealConnectIp(context), ContentType = contentType, ContentLength = new FileInfo(file).Length,
                    FileGuid = Guid.NewGuid().ToString("N")
                };
                // The file is moved into a folder named by its new id before its row is inserted.
                File.Move(file, Path.Combine(Directory.CreateDirectory(WorkflowStorage.GetSavedPath(data.FileGuid)).FullName, name));
                FlowFilesDao.Insert(data);
                guids.Add(data.FileGuid);
            }
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
            // The saved ids are returned together with the download error, so a partial success
            // reports both.
            return (guids, error);
        }

        /// <summary>
        /// 通知（同流程页面：站内通知，链接到工作的办理页）
        /// </summary>
        public static void Notify(HttpContext context, string fromId, string toIds, string title, long runId)
        {
            // An empty recipient list sends nothing.
            if (string.IsNullOrEmpty(toIds))
                return;
            // fromId must parse as an int, or this call throws. The link points to the work's
            // handling page.
            new ExpressOA.Data.FlowData(context).SendBulletin(context, int.Parse(fromId), toIds, "", "", title, "/flow/list/get?id=" + runId, "0",
                DateTime.Now.ToString(), (int)runId, "", "");
        }
    }
}
