/*
 * Lists the files shared on one plan and accepts more uploads. OnGet loads the plan header, finds
 * the workflow guid for the plan through workflow_interface and lists its attachments. OnPost
 * stores the uploads grouped by strTempGuid under the "Plan" + id key, the same key the edit page
 * uses. Display turns one attachment guid into a bold download link.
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
    public partial class fileModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<fileModel> _stringLocalizer;

        public fileModel(IStringLocalizer<fileModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 属性变量

        private long _planId = 0;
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

        public string strName;
        public string strPercent;
        public string strDeptName;
        public string strCreatorName;
        public string strCreateDate;
        public string strLastProgress;
        public long TotalItems = 0;
        public DataTable dtbFiles;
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
        public long intMaxFileSize = 0;
        public string strAttachMaxSize = "";

        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";
        #endregion

        #region 操作函数
        public void OnGet()
        {
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DBMySQL.MakeParam("Id", DbType.Int64 , 0, intPlanId);
            DataTable dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeek", parameters, "ContentWeek");
            if (dt.Rows.Count == 1)
            {
                strName = dt.Rows[0]["Name"].ToString();
                strPercent = MakePercentImage(Int32.Parse(dt.Rows[0]["CompletedPercent"].ToString()));
                strDeptName = GetNames.GetDeptNames(dt.Rows[0]["ToDepartmentId"].ToString());
                strCreatorName = GetNames.GetUserName(dt.Rows[0]["CreateUserId"].ToString());
                strCreateDate = BaseBusinessLogic.FormatDate(Convert.ToDateTime(dt.Rows[0]["CreateDate"].ToString()));

                // Attachments are found through the workflow guid for the ("Plan", id) pair, not
                // through the plan id directly.
                string strGuid = new workflow_interface().GetGuid("Plan", intPlanId.ToString());
                dtbFiles = GetSqlAttachment.GetTeam(strGuid);
                TotalItems = dtbFiles.Rows.Count;

                strAttachMaxSize = GetMaxAttachmentSize();
                intMaxFileSize = GetLongAttachmentSize();

            }
            else
            {
                strMessage = "<div class=\"error_open\">错误：没有您所要查看的计划信息！</div>";
            }
        }

        /// <summary>
        /// Only the store step and the size limits run on POST; the header and file list are not
        /// reloaded, so TotalItems stays 0. Example: plan 42 stores its files under "Plan42".
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            strStorageError = "";
            strMessage = EDMS_file_Method.AddToDB(strTempGuid, "Plan" + intPlanId.ToString(), "Plan", intPlanId.ToString(), HttpContext);
            strAttachMaxSize = GetMaxAttachmentSize();
            intMaxFileSize = GetLongAttachmentSize();
        }

        /// <summary>
        /// Any exception during the lookup, path resolution or rendering is caught and yields an
        /// empty string, as does a lookup that does not return exactly one row.
        /// </summary>
        public string Display(string strFileGuid)
        {
            string strResult = "";

            try
            {
                IDataParameter[] parameters = new IDataParameter[1] { DBMySQL.MakeParam("guid", DbType.String, 0, strFileGuid) };
                DataTable dtbResult = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAAttachmentGuid", parameters, "AttachmentGuid");
                if (dtbResult.Rows.Count == 1)
                {
                    // GetPath is called with the row's Id column rather than the guid; an
                    // exception from it also yields the empty result.
                    string strPath = GetPath(dtbResult.Rows[0]["Id"].ToString()) + @"/";
                    string strFileName = dtbResult.Rows[0]["FileName"].ToString();
                    strResult = @"<b><a class=""attachment"" href=""/office/attach/download?guid=" + System.Net.WebUtility.UrlEncode(strFileGuid) + @""">" + System.Net.WebUtility.HtmlEncode(strFileName) + @"</a></b>";
                }
            }
            catch (Exception)
            {
            }

            return strResult;
        }
        #endregion
    }
}
