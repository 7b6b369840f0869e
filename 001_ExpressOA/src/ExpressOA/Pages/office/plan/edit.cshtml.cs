/*
 * Edits an existing plan for members of its workflow group. OnGet checks membership, loads the
 * plan and fills the bound form fields, turning the comma-separated id lists into names. OnPost
 * checks membership again, normalises the content and id lists, and saves them through one stored
 * procedure. It then mails the people involved, updates the workflow and document folders and
 * stores the uploads grouped by strTempGuid. Finally it calls OnGet, so the form shows the stored
 * record along with the collected messages.
 */
using ExpressBase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.plan
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class editModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 属性变量

        private long _planId = 0;
        /// <summary>
        /// Bound from "id" on GET and POST; every permission check and database call in this page
        /// uses it.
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
        private long _page = 0;
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage
        {
            get
            {
                return _page;
            }
            set
            {
                _page = value;
            }
        }
        /// <summary>
        /// Each form property below has a getter that turns null into an empty string, so the
        /// string operations in OnPost also work on missing inputs.
        /// </summary>
        private string _name;
        [BindProperty]
        public string strName
        {
            get
            {
                return (_name == null) ? "" : _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// Comma-separated user ids of the leaders; the matching Name properties hold display names
        /// resolved from them in OnGet.
        /// </summary>
        private string _toId;
        [BindProperty]
        public string ToId
        {
            get
            {
                return (_toId == null) ? "" : _toId;
            }
            set
            {
                _toId = value;
            }
        }
        private string _toName;
        [BindProperty]
        public string ToName
        {
            get
            {
                return (_toName == null) ? "" : _toName;
            }
            set
            {
                _toName = value;
            }
        }
        private string _participatorId;
        [BindProperty]
        public string ParticipatorId
        {
            get
            {
                return (_participatorId == null) ? "" : _participatorId;
            }
            set
            {
                _participatorId = value;
            }
        }
        private string _participatorName;
        [BindProperty]
        public string ParticipatorName
        {
            get
            {
                return (_participatorName == null) ? "" : _participatorName;
            }
            set
            {
                _participatorName = value;
            }
        }
        private string _managerId;
        [BindProperty]
        public string ManagerId
        {
            get
            {
                return (_managerId == null) ? "" : _managerId;
            }
            set
            {
                _managerId = value;
            }
        }
        private string _managerName;
        [BindProperty]
        public string ManagerName
        {
            get
            {
                return (_managerName == null) ? "" : _managerName;
            }
            set
            {
                _managerName = value;
            }
        }
        private string _status;
        [BindProperty]
        public string strStatus
        {
            get
            {
                return (_status == null) ? "" : _status;
            }
            set
            {
                _status = value;
            }
        }
        private string _completedPercent;
        [BindProperty]
        public string strCompletedPercent
        {
            get
            {
                return (_completedPercent == null) ? "" : _completedPercent;
            }
            set
            {
                _completedPercent = value;
            }
        }
        private string _planContent;
        [BindProperty]
        public string strPlanContent
        {
            get
            {
                return (_planContent == null) ? "" : _planContent;
            }
            set
            {
                _planContent = value;
            }
        }
        /// <summary>
        /// Content used instead of strPlanContent when the converted posted content is shorter than
        /// 7 characters.
        /// </summary>
        private string _planContentTemplate;
        [BindProperty]
        public string strPlanContentTemplate
        {
            get
            {
                return (_planContentTemplate == null) ? "" : _planContentTemplate;
            }
            set
            {
                _planContentTemplate = value;
            }
        }
        /// <summary>
        /// Key that groups the files uploaded with the form; OnPost stores them under the plan's
        /// "Plan" + id key.
        /// </summary>
        private string _tempGuid;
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

        public string strAttach;
        public long intMaxFileSize = 0;
        public string strAttachMaxSize = "";

        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";
        #endregion

        #region 操作函数
        public void OnGet()
        {
            // Permission is checked before loading, so outsiders get only the alert script and no
            // plan data.
            if (!RequestPermission.isInWorkflowGroup(intPlanId, HttpContext))
            {
                strMessage = "<script>alert(\"您没有此权限！\");history.go(-1);</script>";
                return;
            }

            IDataParameter[] parameters = new IDataParameter[1] { DBMySQL.MakeParam("Id", DbType.Int64, 0, intPlanId) };
            DataTable dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeek", parameters, "ContentWeek");
            // Exactly one row is required; otherwise the fields keep whatever was bound and the
            // view gets an alert that navigates back.
            if (dt.Rows.Count == 1)
            {
                strName = dt.Rows[0]["Name"].ToString();
                ToId = dt.Rows[0]["ToId"].ToString();
                // An empty title is passed, so only the names come back, unlike the display page,
                // which passes a title with each list.
                ToName = GetNames.GetUserNames("", ToId);
                ParticipatorId = dt.Rows[0]["ParticipatorId"].ToString();
                ParticipatorName = GetNames.GetUserNames("", ParticipatorId);
                ManagerId = dt.Rows[0]["ManagerId"].ToString();
                ManagerName = GetNames.GetUserNames("", ManagerId);
                strPlanContent = dt.Rows[0]["Content"].ToString();
                strStatus = dt.Rows[0]["Status"].ToString();
                strCompletedPercent = dt.Rows[0]["CompletedPercent"].ToString();
            }
            else
            {
                strMessage = "<script>alert(\"没有您所要修改的进度！\");history.go(-1);</script>";
            }
        }

        /// <summary>
        /// The posted values are rewritten in place, so after saving the properties no longer match
        /// what the user sent; the OnGet call at the end replaces them with the stored row.
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            strMessage = "";
            if (RequestPermission.isInWorkflowGroup(intPlanId, HttpContext))
            {
                strStorageError = "";
                // Posted content is converted back to HTML before saving; the display page
                // converts it the other way.
                strPlanContent = HtmlConvert.FopToHtmlChinese(strPlanContent);
                // Example: converted content "abc" (3 characters) is replaced by the template,
                // while content of 7 or more characters is kept.
                if (strPlanContent.Length < 7) strPlanContent = strPlanContentTemplate;
                // Id lists are wrapped in commas before saving and mailing, so "3,5" becomes
                // ",3,5,", which gives every id a comma on both sides.
                ToId = "," + ToId + ",";
                ParticipatorId = "," + ParticipatorId + ",";
                ManagerId = "," + ManagerId + ",";
                // The eight parameters follow the order of the update procedure. The name is sized
                // 50, the id lists 500 and the content 10000; status and percent are passed as the
                // posted strings with numeric DbTypes.
                IDataParameter[] parameters = new IDataParameter[8];
                parameters[0] = DBMySQL.MakeParam("Id", DbType.Int64 , 0, intPlanId);
                parameters[1] = DBMySQL.MakeParam("Name", DbType.String, 50, strName);
                parameters[2] = DBMySQL.MakeParam("ToId", DbType.String, 500, ToId);
                parameters[3] = DBMySQL.MakeParam("ParticipatorId", DbType.String, 500, ParticipatorId);
                parameters[4] = DBMySQL.MakeParam("ManagerId", DbType.String, 500, ManagerId);
                parameters[5] = DBMySQL.MakeParam("Status", DbType.Int64 , 0, strStatus);
                parameters[6] = DBMySQL.MakeParam("CompletedPercent", DbType.Int32 , 0, strCompletedPercent);
                parameters[7] = DBMySQL.MakeParam("Content", DbType.String, 10000, strPlanContent);
                DBMySQL.RunProcedureNone(DBMySQL.Conn, "SAPlanUpdate", parameters);
                // Mail is sent after the update, using the comma-wrapped id lists and the content
                // converted back to display form; its result starts the message, and the status
                // text is appended to it.
                strMessage = MailClass.SendMailPlan("Plan", intPlanId, ToId, ParticipatorId, ManagerId, HtmlConvert.HtmlToFopChinese(strPlanContent), HttpContext, Request);
                strMessage += GetEDMSClasses.GetStatusMessage(strStatus);
                // 更改工作流及EDMS目录
                EDMS_file_Method.UpdateTempFlow("Plan", intPlanId.ToString(), ToId, ParticipatorId, ManagerId, "供参考传阅");
                // 产生数据
                strMessage += EDMS_file_Method.AddToDB(strTempGuid, "Plan" + intPlanId.ToString(), "Plan", intPlanId.ToString(), HttpContext);
            }
            else
            {
                strMessage = "<script>alert(\"您没有此权限！\");history.go(-1);</script>";
            }
            // OnGet runs for both outcomes and repeats the permission check. When the plan is
            // found it reloads the saved row into the form and leaves strMessage intact; when
            // permission or the row is missing it overwrites strMessage with its own alert.
            OnGet();
        }
        #endregion

    }
}
