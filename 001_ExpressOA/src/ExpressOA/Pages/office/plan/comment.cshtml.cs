/*
 * Shows one plan with its discussion thread about a chosen item and accepts a new comment on it.
 * OnGet loads the plan header by the bound id, turns the guid prefix into a reply heading through
 * GetReply, lists existing entries from GetSqlForum and builds action links that depend on the
 * viewer's permissions. OnPost stores the comment through GetSqlForum.InsertForum. Only when that
 * returns an empty message does it move uploads keyed by strTempGuid into the forum and attachment
 * stores and mail the plan members; otherwise it deletes those entries. Display renders one
 * attachment link for the view.
 */
using ExpressBase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using System.IO;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.plan
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public partial class commentModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<commentModel> _stringLocalizer;

        public commentModel(IStringLocalizer<commentModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region 属性变量

        private long _planId = 0;
        /// <summary>
        /// Bound from the "id" query or form value on both GET and POST, so the same plan id
        /// reaches OnGet, OnPost and the links built from it; a missing value leaves 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPlanId
        {
            get
            {
                return _planId;
            }
            set
            {
                _planId = value;
            }
        }
        private string _commentGuid = "";
        /// <summary>
        /// Bound from "guid" on GET and POST. Its first character selects the kind of item being
        /// replied to in GetReply, and the getter turns null into an empty string so the Length and
        /// Substring calls below need no null check.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strCommentGuid
        {
            get
            {
                return (_commentGuid == null) ? "" : _commentGuid;
            }
            set
            {
                _commentGuid = value;
            }
        }

        /// <summary>
        /// Heading shown above the thread: the GetReply text, extended in OnGet with the viewer's
        /// action links.
        /// </summary>
        public string strCommentToUserName;
        public string strName;
        public string strPercent;
        public string strDeptName;
        public string strCreatorName;
        public string strCreateDate;
        public string strLastProgress;
        /// <summary>
        /// Number of rows in dtbComment, set in OnGet; it stays 0 on POST and when the plan is not
        /// found.
        /// </summary>
        public long TotalItems = 0;
        public DataTable dtbComment;
        private string _commentContent;
        /// <summary>
        /// Posted comment body; OnPost HTML-encodes it only when passing it to the mail step.
        /// </summary>
        [BindProperty]
        public string strCommentContent
        {
            get
            {
                return (_commentContent == null) ? "" : _commentContent;
            }
            set
            {
                _commentContent = value;
            }
        }
        private string _tempGuid;
        /// <summary>
        /// Posted key that groups files uploaded with this comment before the comment exists;
        /// OnPost either transfers them under the plan or deletes them by this key.
        /// </summary>
        [BindProperty]
        public string strTempGuid
        {
            get
            {
                return (_tempGuid == null) ? "" : _tempGuid;
            }
            set
            {
                _tempGuid = value;
            }
        }

        public long intMaxFileSize = 0;
        public string strAttachMaxSize = "";

        /// <summary>
        /// Set by OnPost so the view can tell a submission result from a first visit.
        /// </summary>
        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";
        #endregion

        #region 操作函数
        public void OnGet()
        {
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DBMySQL.MakeParam("Id", DbType.Int64 , 0, _planId);
            // The plan header comes from one stored-procedure call; any result other than exactly
            // one row, including for an unknown id or 0, falls to the error message below.
            DataTable dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeekTeam", parameters, "ContentWeekTeam");
            if (dt.Rows.Count == 1)
            {
                strName = dt.Rows[0]["Name"].ToString();
                // CompletedPercent is parsed with Int32.Parse, so a null or non-numeric column
                // value throws here instead of producing an image.
                strPercent = MakePercentImage(Int32.Parse(dt.Rows[0]["CompletedPercent"].ToString()));
                strDeptName = GetNames.GetDeptNames(dt.Rows[0]["ToDepartmentId"].ToString());
                strCreatorName = GetNames.GetUserName(dt.Rows[0]["CreateUserId"].ToString());
                strCreateDate = BaseBusinessLogic.FormatDate(Convert.ToDateTime(dt.Rows[0]["CreateDate"].ToString()));

                // Computed before the permission checks so the action links below can be appended
                // to it.
                strCommentToUserName = GetReply(strCommentGuid);
                strAttachMaxSize = GetMaxAttachmentSize();
                intMaxFileSize = GetLongAttachmentSize();

                // The thread is looked up by the comment guid, not the plan id; with an empty guid
                // GetReply yields its fallback text and the list is queried with an empty string.
                dtbComment = GetSqlForum.GetOtherForum(strCommentGuid);
                TotalItems = dtbComment.Rows.Count;

                string strTitle = "";
                string strAction = "";
                // Permission tiers are checked in order and only the first match applies.
                // Workflow-group members get edit, progress, delete and append links plus a title;
                // company or department managers get delete and append; team members get append
                // only; anyone else gets none. Example: a department manager who is also in the
                // workflow group gets the full set.
                if (RequestPermission.isInWorkflowGroup(_planId, HttpContext))
                {
                    strTitle = "回复里面的评论";
                    strAction = "<a href=\"/Office/Plan/Edit?id=" + _planId + "\">修改</a> " +
                    "<a href=\"/Office/Plan/Update?id=" + _planId + "\">进度</a> " +
                    "<a href=\"/Office/Plan/Delete?id=" + _planId + "\">删除</a> " +
                    "<a href=\"/Office/Plan/File?id=" + _planId + "\">追加</a>";
                }
                else if (RequestPermission.isCompanyManager(HttpContext) || RequestPermission.isDepartmentManager(HttpContext))
                    strAction = "<a href=\"/Office/Plan/Delete?id=" + _planId + "\">删除</a> <a href=\"/Office/Plan/File?id=" + _planId + "\">追加</a>";
                else if (RequestPermission.isInTeam(_planId,HttpContext))
                    strAction = "<a href=\"/Office/Plan/File?id=" + _planId + "\">追加</a>";

                // Links are appended only when the guid is non-empty and its first character is
                // not whitespace; strTitle is non-empty only in the workflow-group case.
                if (strCommentGuid.Length > 0 && strCommentGuid.Substring(0, 1).Trim().Length > 0)
                    strCommentToUserName = strCommentToUserName + "　的评论 " + strTitle + strAction;
            }
            else
            {
                strMessage = "<div class=\"error_open\">错误：没有您所要查看的计划信息！</div>";
            }
        }

        /// <summary>
        /// OnPost fills only the attachment limits and messages; the plan header, heading and
        /// thread stay unset because OnGet is not called here.
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            strStorageError = "";
            strAttachMaxSize = GetMaxAttachmentSize();
            intMaxFileSize = GetLongAttachmentSize();

            // The plan id and the fixed "Plan" sheet name identify the owner record for the
            // insert, the file transfer, the attachment store and the rollback delete.
            string strSheetId = _planId.ToString();
            string strSheetName = "Plan";

            strMessage = GetSqlForum.InsertForum(strSheetId, strSheetName, strCommentGuid, HttpContext);
            // Created before the branch because both the success path (Transfer) and the failure
            // path (Delete) use it.
            Forum forum = new Forum(workflow_bridge.Conn, workflow_bridge.Conn_Log);
            // An empty return from InsertForum counts as success; any text is both shown and used
            // as the signal to roll back.
            if (strMessage == "")
            {
                // Each later step appends its own message, so strMessage collects the transfer,
                // attachment and mail results in that order; every step runs even if an earlier
                // one returned text.
                strMessage += forum.Transfer(strSheetId, workflow_bridge.TABLE_NAME.xa_Forums, strTempGuid);
                // 产生数据
                strMessage += EDMS_file_Method.AddToDB(strTempGuid, strCommentGuid, strSheetName, strSheetId, HttpContext);
                // Content is HTML-encoded before it enters the mail body.
                strMessage += MailClass.SendMailCommentPlan(_planId, System.Web.HttpUtility.HtmlEncode(strCommentContent), HttpContext, Request);
            }
            else
            {
                // Removes the entries stored under strTempGuid for this plan, so uploads from a
                // failed comment are not left attached.
                strMessage += forum.Delete(strSheetName, _planId.ToString(), strTempGuid);
                strStorageError = "本次交流没有成功！";
            }
        }

        /// <summary>
        /// Builds the heading for the item being replied to from the guid's first character. "t"
        /// and "c" look up an author and date by the full guid through two different procedures,
        /// "p" treats the rest as a numeric progress id, and anything else, including an empty
        /// guid, returns a fixed fallback text. A lookup that does not return exactly one row
        /// leaves the result empty.
        /// </summary>
        public string GetReply(string strGuid)
        {
            string strResult = "";
            DataTable dbtComment;
            switch (strGuid.Length > 0 ? strGuid.Substring(0, 1) : "")
            {
                case "t":
                    IDataParameter[] parameters = new IDataParameter[1];
                    parameters[0] = DBMySQL.MakeParam("guid", DbType.String, 0, strGuid);
                    dbtComment = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentForumGuid", parameters, "ContentForumGuid");
                    if (dbtComment.Rows.Count == 1)
                    {
                        strResult = GetNames.GetUserName(dbtComment.Rows[0]["FromUserId"].ToString()) + "（" + BaseBusinessLogic.FormatDate(Convert.ToDateTime(dbtComment.Rows[0]["CreateDate"].ToString())) + "）的评论";
                    }
                    break;
                case "c":
                    parameters = new IDataParameter[1];
                    parameters[0] = DBMySQL.MakeParam("guid", DbType.String, 0, strGuid);
                    dbtComment = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentCommentGuid", parameters, "ContentCommentGuid");
                    if (dbtComment.Rows.Count == 1)
                    {
                        strResult = GetNames.GetUserName(dbtComment.Rows[0]["FromUserId"].ToString()) + "（" + BaseBusinessLogic.FormatDate(Convert.ToDateTime(dbtComment.Rows[0]["CreateDate"].ToString())) + "）的评论";
                    }
                    break;
                case "p":
                    parameters = new IDataParameter[1];
                    // Example: "p42" becomes Id 42; a non-numeric tail makes Int64.Parse throw,
                    // and "p" alone leaves an empty string that also throws.
                    parameters[0] = DBMySQL.MakeParam("Id", DbType.Int64 , 0, Int64.Parse(strGuid.Substring(1, strGuid.Length - 1)));
                    dbtComment = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentProgress", parameters, "ContentProgress");
                    if (dbtComment.Rows.Count == 1)
                    {
                        // The heading for a progress entry combines the week number, year, month,
                        // updater and update date from that row.
                        strResult = "第" + dbtComment.Rows[0]["WeekTH"].ToString() + "周 " + dbtComment.Rows[0]["Year"].ToString() + "年 " + dbtComment.Rows[0]["Month"].ToString() + "月进度（" + GetNames.GetUserName(dbtComment.Rows[0]["CreateUserId"].ToString()) + BaseBusinessLogic.FormatDate(Convert.ToDateTime(dbtComment.Rows[0]["CreateDate"].ToString())) + "更新）";
                    }
                    break;
                default:
                    strResult = "不存在该项目的交流";
                    break;
            }
            return strResult;
        }
        /// <summary>
        /// Renders one attachment as a download link by its guid, or as a not-found text when the
        /// lookup does not return exactly one row; the file name starts as a default label before
        /// the lookup.
        /// </summary>
        public string Display(string attachmentId)
        {
            string strResult = "";
            string fileName = "文件";

            DataTable dbtComment = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAAttachmentGuid", new IDataParameter[1] { DBMySQL.MakeParam("guid", DbType.String, 0, attachmentId) }, "AttachmentGuid");
            if (dbtComment.Rows.Count == 1)
            {
                fileName = dbtComment.Rows[0]["FileName"].ToString();
                string path = "";
                // The storage folder is probed in three layouts under the UploadFileRootPath
                // setting: an EDMS subfolder with backslash separators, then with forward slashes,
                // then the root alone. The first one that exists sets path, which always ends in
                // the id followed by "E".
                if (System.IO.Directory.Exists(System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"] + @"EDMS\"))
                {
                    path = System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"] + @"EDMS\" + attachmentId + @"E\";
                }
                else if (System.IO.Directory.Exists(System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"] + @"EDMS/"))
                {
                    path = System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"] + @"EDMS/" + attachmentId + @"E/";
                }
                else if (System.IO.Directory.Exists(System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"]))
                {
                    path = System.Configuration.ConfigurationManager.AppSettings["UploadFileRootPath"] + attachmentId + @"E/";
                }
                // The guid is URL-encoded for the query string and the file name HTML-encoded for
                // the link text.
                strResult = @"<a class=""attachment"" href=""/office/attach/download?guid=" + System.Net.WebUtility.UrlEncode(attachmentId) + @""">" + System.Net.WebUtility.HtmlEncode(fileName) + @"</a><br/>";
            }
            else
            {
                strResult = @"文件" + attachmentId + @"，没找到。";
            }
            return strResult;
        }
        #endregion

    }
}
