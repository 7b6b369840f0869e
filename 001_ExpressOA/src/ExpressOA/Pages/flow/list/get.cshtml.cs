/*
 * Main page for viewing and handling one run. The GET handler checks view rights, loads the run,
 * and builds the HTML strings the view prints: the form filled with run data, the public
 * attachments, all comments, the step diagram and the action links, which only operators get.
 * OnPost saves the operator's editable fields, the comment, uploaded public files and comment
 * files, then redirects back to the GET so a refresh does not post again. The QR handler first
 * runs the whole GET build and then adds a login QR code. The helpers HTML-encode all text taken
 * from the database before putting it into markup.
 */
using ExpressOA.Base;
using System.Security.Claims;
using Brasator.FlowCore;
using ExpressOA.Code;
using ExpressOA.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class getModel : PageModel
    {
        private readonly IStringLocalizer<getModel> _stringLocalizer;

        public getModel(IStringLocalizer<getModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The run id comes from the "id" query value, as used in the redirect and the bulletin
        /// links elsewhere.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }

        private long longFlowId = 0;

        public string strTitle;
        public string strJsVars;
        public string strSaveScript;
        public string strJSFiles;
        public string strFormScript;
        public string strFormCssHtml;
        public bool isHaveRichtext = false;    //控制是否显示富文本区域的切换方式

        public bool isMobileWebQrCode = false;    //是否在手机端或微端上办理的工作流 用于E签宝签字 不让显示图片

        public bool isWithESignature = false;   //是否有e签宝电子印章
        public string esignHeight = "";

        public List<string> ImageControlList = new List<string>();

        public Dictionary<string, string> AttachmentControlList = new Dictionary<string, string>();
        //保存图片控件中的图片
        public DateTime runStartTime;

        public string strTop = "";
        public string strFormHtmlSource = "";
        public string strWorkPrintIcons = "";   //表单上的打印按钮和打印ICON
        public string strWorkflowCondition = "";
        public string strGoToDiagram = "";
        public string strESign = "";
        public string strRunName = "";
        public string strPrcsName = "";
        public string strOp = "";
        public long intMaxFileSize = 0;   //总附件大小
        public string strAttachMaxSize = "";
        string StrFileSizeOut = "";
        public string strErrorMessage = "";
        public bool isFiles = false;
        public string strFiles = "";
        public bool isFilesUpload = false;
        public bool isFileUploadEnable = false;
        public bool isComment = false;
        public string strComment;
        public string strCommentMessage;
        /// <summary>
        /// These HTML comments are the defaults the view prints when nothing is built for that
        /// area.
        /// </summary>
        public string strFlowDiagram = "<!-- 无图片 -->";
        public string strMobileWebQrCodeImg = "<!-- 无图片 -->";
        public string strMobileWebQrCodeButton = "<!-- 无图片 -->";
        public string strButtons = "<!-- 按钮 -->";

        /// <summary>
        /// On GET it is not bound, so OnGetAsync fills it with the user's saved comment for the
        /// current step; on POST it carries the edited comment.
        /// </summary>
        [BindProperty]
        public string strCommentContent { get; set; }

        /// <summary>
        /// Runs synchronously despite its name. OnPost and the QR handler also call it to rebuild
        /// every page field.
        /// </summary>
        public void OnGetAsync()
        {
            runStartTime = DateTime.Now;
            string strUserId = User.Identity.Name;
            // The view right is checked before loading the run, so users without access learn
            // nothing about it.
            if (!WorkflowCore.IsView(longRunId, strUserId))
            {
                strErrorMessage = "工作不存在或无权查看";
                return;
            }
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, strUserId);
            // Even a viewer is stopped when the run info reports an error.
            if (!string.IsNullOrEmpty(info.strError))
            {
                strErrorMessage = info.strError;
                return;
            }
            longFlowId = info.FlowId;
            strTitle = info.RunName;
            strRunName = info.RunName;
            strPrcsName = info.PrcsName;
            strOp = info.IsOp ? "1" : "0";
            isWithESignature = Utility.IsWithESignature();
            isFileUploadEnable = new Belsalia.FlowCore.SystemConfig().FileUploadEnable;

            // 表单 1：可编辑字段（经办人）与隐藏字段
            DataTable dtbForms = WorkflowCore.Forms(longRunId);
            // The first form row, or null; with null the form model and CSS become empty strings.
            DataRow drForm = dtbForms.Rows.Count > 0 ? dtbForms.Rows[0] : null;
            System.Collections.Hashtable hsbRunData = null;
            DataTable dtbRunData = null;
            FlowRunDataDao.SelectDataByRunId(longRunId, ref hsbRunData, ref dtbRunData);
            // Only operators get editable fields. This is the same section of PrcsItem that OnPost
            // uses to decide which posted fields to save.
            List<string> listEditable = info.IsOp ? FlowFormItems.Section(info.PrcsItem, 0) : new List<string>();
            strFormHtmlSource = FlowFormItems.Fill(drForm == null ? "" : Convert.ToString(drForm["form_model"]), hsbRunData, listEditable, FlowFormItems.Section(info.HiddenItem, 0));
            strFormCssHtml = drForm == null ? "" : Convert.ToString(drForm["form_css_html"]);
            ImageControlList = info.ImageControlList;
            AttachmentControlList = info.AttachmentControlList;
            isHaveRichtext = info.RichtextControlList.Count > 0;

            AttachmentView(info.IsOp, info.AttachmentId, info.AttachPriv, Utility.IsBusinessOrEnterpriseEdition(), Utility.IsBusinessOrEnterpriseEdition());
            isFiles = info.IsFiles;
            isFilesUpload = info.IsFilesUpload;
            isComment = info.IsOp && info.Comment == 1;
            CommentView(longRunId, info.PrcsId, strUserId, Utility.IsBusinessOrEnterpriseEdition(), Utility.IsBusinessOrEnterpriseEdition());
            string strCommentAttachmentId = info.CommentAttachmentId, strMyComment = "";
            // The two values passed in stay as they are unless the user has a saved comment row
            // for this step.
            GetMyCurrentComment(longRunId, info.PrcsId, strUserId, ref strCommentAttachmentId, ref strMyComment);
            strCommentContent ??= strMyComment;
            FlowDiagramView(longRunId, info.FlowId, info.FlowType);

            // 经办人的操作：转交（固定流程选步骤，自由流程选人）、回退、移交、办理完毕、收回、删除
            List<string> listButton = new List<string>();
            if (info.IsOp)
            {
                // FlowType 2 (free flow) forwards by choosing people; every other type links to
                // the fixed-route page where a step is chosen.
                listButton.Add(info.FlowType == 2 ? "<a id=\"forward\" href=\"/flow/list/free_forward?run_id=" + longRunId + "\">转交</a>"
                    : "<a id=\"forward\" href=\"/flow/list/fixup_forward?run_id=" + longRunId + "\">转交</a>");
                // Ending from this page is offered only for free flows; in fixed flows ending is a
                // choice on the forward page.
                if (info.FlowType == 2)
                    listButton.Add("<a id=\"complete\" href=\"/flow/list/free_complete?run_id=" + longRunId + "\">结束</a>");
                listButton.Add("<a id=\"back\" href=\"/flow/list/fixup_back?run_id=" + longRunId + "\">回退</a>");
                listButton.Add("<a id=\"entrust\" href=\"/flow/list/free_entrust?run_id=" + longRunId + "\">移交</a>");
                listButton.Add("<a id=\"comment-done\" href=\"/flow/list/fixup_comment_done?run_id=" + longRunId + "\">办理完毕</a>");
                listButton.Add("<a id=\"delete\" href=\"/flow/list/delete?run_id=" + longRunId + "\">删除</a>");
            }
            // Recall does not depend on being an operator, so it can appear for users who have
            // already forwarded.
            if (FlowRunDao.DisplayCallback(longRunId, strUserId))
                listButton.Add("<a id=\"callback\" href=\"/flow/list/callback?run_id=" + longRunId + "\">收回</a>");
            strButtons = string.Join(" ", listButton);
        }

        /// <summary>
        /// 保存：经办人填写的表单字段、会签意见及其附件、公共附件；然后回到本页
        /// </summary>
        public ActionResult OnPost(List<IFormFile> uploadFiles, List<IFormFile> commentFiles)
        {
            string strUserId = User.Identity.Name;
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, strUserId);
            // A non-operator gets the full page rebuilt with an error instead of a redirect, so
            // the message can be shown.
            if (!info.IsOp)
            {
                OnGetAsync();
                strErrorMessage = "无当前工作的办理权限！";
                return Page();
            }
            // Only fields that are editable for this step and present in the post are written;
            // other posted keys are ignored.
            foreach (string strItem in FlowFormItems.Section(info.PrcsItem, 0).Where(item => Request.Form.ContainsKey(item)))
            {
                FlowRunDataDao.InsertOrUpdate(longRunId, strItem, Request.Form[strItem].ToString());
            }
            HostConfig host = new HostConfig(HttpContext);
            // The turn id of the user's first current-work row becomes part of the comment
            // attachment id below.
            int intTurnId = Convert.ToInt32(WorkflowCore.GetCurrentWorkByRunId(strUserId, longRunId).Rows[0]["turn_id"]);
            FlowRunCommentData comment = new FlowRunCommentData { RunId = longRunId, PrcsId = info.PrcsId, FlowPrcs = info.FlowPrcs, UserId = strUserId, CommentIp = host.IpAddress };
            // The comment text is saved only when the step allows comments and a value was bound.
            if (info.Comment == 1 && strCommentContent != null)
            {
                comment.CommentContent = strCommentContent;
                FlowRunCommentDao.InsertOrUpdateCommentContent(comment);
            }
            // Because && short-circuits, files are saved only when uploading is allowed. The run's
            // attachment id is written only when a file was saved and the run had no id yet, so it
            // is set once.
            if (info.IsFilesUpload && SaveFiles(uploadFiles, FlowData.AttachmentId(longRunId), "workflow", host) && string.IsNullOrEmpty(info.AttachmentId))
            {
                FlowRunDao.UpdateAttachmentId(longRunId, FlowData.AttachmentId(longRunId));
            }
            // Example: run attachment id A, user 12 and turn 2 give "A_12_2", so each user's files
            // for each turn are kept apart.
            string strCommentAttachmentId = FlowData.AttachmentId(longRunId) + "_" + strUserId + "_" + intTurnId;
            if (info.Comment == 1 && SaveFiles(commentFiles, strCommentAttachmentId, "workflow_comment", host))
            {
                comment.AttachmentId = strCommentAttachmentId;
                FlowRunCommentDao.InsertOrUpdateAttachmentId(comment);
            }
            // Redirecting to GET rebuilds the page from stored data and keeps a refresh from
            // posting again.
            return Redirect("/flow/list/get?id=" + longRunId);
        }

        /// <summary>
        /// 上传的文件存入流程附件目录（每个文件在以其编号命名的目录中）并登记；被禁止的扩展名不收。有文件存入时为 true
        /// </summary>
        private bool SaveFiles(List<IFormFile> files, string strAttachmentId, string strAttachType, HostConfig host)
        {
            bool isSaved = false;
            // A null list counts as empty, and zero-length files are skipped.
            foreach (IFormFile file in (files ?? new List<IFormFile>()).Where(f => f.Length > 0))
            {
                // Only the file name part of the client-supplied name is kept.
                string strName = Path.GetFileName(file.FileName);
                // The deny list is wrapped in pipes and searched for "|" + the lower-cased dotted
                // extension + "|". For example, ".exe" matches only when the list holds ".exe" in
                // exactly that form, and a name without an extension searches for "||".
                if (strName == "" || ("|" + FileNameFilter.FileDenyExt + "|").Contains("|" + Path.GetExtension(strName).ToLowerInvariant() + "|"))
                    continue;
                FlowFilesData data = new FlowFilesData
                {
                    AttachmentId = strAttachmentId, AttachType = strAttachType, Name = strName, UserId = User.Identity.Name, UserName = host.UserName,
                    DeptName = host.DeptName, AddTime = DateTime.Now, AddIp = host.IpAddress, ContentType = file.ContentType, ContentLength = file.Length,
                    FileGuid = Guid.NewGuid().ToString("N")
                };
                // A new GUID per file gives each file its own directory; CreateDirectory also
                // returns the directory if it already exists.
                string strPath = Directory.CreateDirectory(WorkflowStorage.GetSavedPath(data.FileGuid)).FullName;
                // CreateNew throws rather than overwrite an existing file of the same name.
                using (FileStream stream = new FileStream(Path.Combine(strPath, strName), FileMode.CreateNew))
                {
                    file.CopyTo(stream);
                }
                // The database row is added only after the file has been written.
                FlowFilesDao.Insert(data);
                isSaved = true;
            }
            return isSaved;
        }

        public ActionResult OnGetMobileWebQrCodeAsync()
        {
            OnGetAsync();
            // The QR code is built only for operators and only when the sign-in token feature is
            // on; otherwise this handler shows the normal page.
            if (strOp == "1" && MobileWebSignInToken.Enable())
            {
                // 手机扫码以当前用户登录，办理这一工作
                string strToken = null;
                // The token is returned through the ref argument and binds the login to this user
                // and this run.
                MobileWebSignInToken.Create(User.FindFirstValue(ClaimTypes.NameIdentifier), longRunId, ref strToken);
                // An absolute URL built from the current request, so the phone reaches the same
                // host and path base.
                string strUrl = Request.Scheme + "://" + Request.Host + Request.PathBase + "/mobile/web/login?token=" + strToken;
                isMobileWebQrCode = true;
                // The PNG bytes are embedded as a base64 data URI, so no separate image request is
                // needed.
                strMobileWebQrCodeImg = "<img id=\"mobile-qrcode\" alt=\"QR\" src=\"data:image/png;base64," + Convert.ToBase64String(ImageHelper.MakeQrCode(strUrl)) + "\" />";
            }
            return Page();
        }



        #region 显示附件(分五种权限显示)

        void AttachmentView(bool isOp, string publicAttachmentId, string attachPriv, bool isEnterpriseEdition, bool isBusinessEdition)
        {
            // 公共附件：下载链接；经办人在附件权限含“删除”（或未设定）时可删除自己上传的
            DataTable dtbFiles = FlowFilesDao.SelectByAttachmentId(publicAttachmentId);
            // The attachment id is recorded for the current user; FileLink does the same for each
            // file's GUID.
            WorkflowFileAccessId.Add(User.Identity.Name, publicAttachmentId);
            // Deleting needs operator rights and either no attachment rights setting or one
            // containing ",delete," with both commas, so the setting must be comma-wrapped.
            bool isDelete = isOp && (string.IsNullOrEmpty(attachPriv) || attachPriv.Contains(",delete,"));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (DataRow dr in dtbFiles.Rows)
            {
                // Even with delete rights, only files the user uploaded get a delete link.
                sb.Append(FileLink(dr, isDelete && Convert.ToString(dr["user_id"]) == User.Identity.Name ? "delete_attach" : null));
            }
            strFiles = sb.ToString();
        }

        /// <summary>
        /// 一个文件：下载链接、大小、上传人；deletePage 不为空时另有删除链接
        /// </summary>
        private string FileLink(DataRow dr, string deletePage)
        {
            string strGuid = Convert.ToString(dr["file_guid"]);
            WorkflowFileAccessId.Add(User.Identity.Name, strGuid);
            // File name and uploader are HTML-encoded. The delete link uses &amp; because the
            // string is inserted into HTML as it is.
            return "<div class=\"attachment\"><a href=\"/webapi/v2/flowfile/download?guid=" + strGuid + "\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["name"])) + "</a> ("
                + WorkflowStorage.FormatSize(Convert.ToInt64(dr["content_length"])) + ", " + HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"])) + ")"
                + (deletePage == null ? "" : " <a class=\"delete\" href=\"/flow/list/" + deletePage + "?run_id=" + longRunId + "&amp;guid=" + strGuid + "\">删除</a>") + "</div>";
        }

        #endregion

        #region 查看会签意见(权限控制：可编辑，可删除本人的，不可删除其他人的)

        void CommentView(long runId, int prcsId, string userId, bool isEnterpriseEdition, bool isBusinessEdition)
        {
            // 全部会签意见（步骤、人员、时间、内容、附件）；本人的意见附件可删除
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Every comment of the run is listed, not only the current step's, each followed by
            // its own attachments.
            foreach (DataRow dr in WorkflowCore.GetAllRunComment(runId).Rows)
            {
                sb.Append("<div class=\"comment\"><span class=\"comment-user\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"])) + "</span> ("
                    + HtmlEncoder.Default.Encode(Convert.ToString(dr["prcs_name"])) + ", " + Convert.ToDateTime(dr["edit_time"]).ToString("yyyy-MM-dd HH:mm") + "): "
                    + "<span class=\"comment-content\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["comment_content"])) + "</span>");
                foreach (DataRow drFile in FlowFilesDao.SelectByAttachmentId(Convert.ToString(dr["attachment_id"])).Rows)
                {
                    // A comment's files are deletable only when the comment belongs to the viewing
                    // user.
                    sb.Append(FileLink(drFile, Convert.ToString(dr["user_id"]) == userId ? "delete_comment_attach" : null));
                }
                sb.Append("</div>");
            }
            strComment = sb.ToString();
            // The placeholder text is used only when no comment was appended at all.
            strCommentMessage = sb.Length == 0 ? "暂无会签意见" : "";
        }

        #endregion

        #region 获取本次办理中自己保存的会签信息

        void GetMyCurrentComment(long runId, int prcsId, string userId, ref string commentAttachmentId, ref string commentContent)
        {
            DataTable dtb = FlowRunCommentDao.SelectCurrentPrcs(runId, prcsId, userId);
            if (dtb.Rows.Count > 0)
            {
                commentAttachmentId = Convert.ToString(dtb.Rows[0]["attachment_id"]);
                commentContent = Convert.ToString(dtb.Rows[0]["comment_content"]);
            }
        }

        #endregion

        #region 查看工作流跳转图

        void FlowDiagramView(long runId, int flowId, int flowType)
        {
            // 经过的步骤及其经办情况
            DataTable dtbRunPrcs = WorkflowCore.GetAllRunPrcs(runId);
            DataTable dtbForms = WorkflowCore.Forms(runId);
            System.Text.StringBuilder sb = new System.Text.StringBuilder("<ol id=\"flow-diagram\">");
            // Each step number appears once, in the order GetAllRunPrcs returns the rows.
            foreach (int intPrcsId in dtbRunPrcs.Rows.Cast<DataRow>().Select(dr => Convert.ToInt32(dr["prcs_id"])).Distinct())
            {
                sb.Append(GetPrcsDetail(dtbRunPrcs, intPrcsId, dtbForms, "yyyy-MM-dd HH:mm"));
            }
            strFlowDiagram = sb.Append("</ol>").ToString();
        }
        #endregion

        #region 生成办理步骤细节

        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, DataTable dtbForms, string longDateTimePattern)
        {
            // 该步骤各经办人：姓名、主办、状态、到达时间与用时
            DataRow[] arrRow = dtbRunPrcs.Select("prcs_id = " + prcsId, "turn_id, id");
            if (arrRow.Length == 0)
                return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder("<li class=\"prcs\">" + prcsId + ". " + HtmlEncoder.Default.Encode(Convert.ToString(arrRow[0]["prcs_name"])));
            foreach (DataRow dr in arrRow)
            {
                // Index 0 is empty, and any prcs_flag beyond the array also gives an empty status.
                string[] arrFlag = { "", "未接收", "办理中", "已转交", "已结束", "已离线审批" };
                int intFlag = Convert.ToInt32(dr["prcs_flag"]);
                // Transfer outranks back, and both outrank prcs_flag; for example, transfer "1"
                // with flag 2 shows "已移交".
                string strFlag = Convert.ToString(dr["transfer"]) == "1" ? "已移交" : Convert.ToString(dr["back"]) == "1" ? "已回退" : intFlag < arrFlag.Length ? arrFlag[intFlag] : "";
                DateTime dtmBegin = Convert.ToDateTime(dr["create_time"]);
                // A step that has not been delivered yet is timed up to now.
                DateTime dtmEnd = dr["deliver_time"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(dr["deliver_time"]);
                sb.Append(" <span class=\"prcs-user\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"])) + (Convert.ToString(dr["host_flag"]) == "1" ? "(主办)" : "")
                    + " " + strFlag + " " + dtmBegin.ToString(longDateTimePattern) + " " + TimeSpanFormat(dtmEnd - dtmBegin) + "</span>");
            }
            return sb.Append("</li>").ToString();
        }
        #endregion

        /// <summary>
        /// Only the largest non-zero unit is kept, because the else-if chain fills at most one
        /// slot. For example, 1 day 5 hours gives "1天" and 5 minutes 30 seconds gives "5分钟". Zero
        /// or negative spans give "".
        /// </summary>
        string TimeSpanFormat(TimeSpan span)
        {
            string str;
            int days = span.Days;
            int hours = span.Hours;
            int minutes = span.Minutes;
            int seconds = span.Seconds;
            string[] strlist = new string[4];
            if (days > 0)
                strlist[0] = days + "天";
            else if (hours > 0)
                strlist[1] = hours + "小时";
            else if (minutes > 0)
                strlist[2] = minutes + "分钟";
            else if (seconds > 0)
                strlist[3] = seconds + "秒";
            str = "";
            for (int i = 0; i < 4; i++)
            {
                if (strlist[i] == null)
                    continue;
                str += strlist[i];
            }
            return str;
        }
    }
}
