/*
 * Shows a team task with its comments and lets a signed-in user post a comment with attached
 * files. OnGet picks the upload limits from either cloud storage or the local attachment settings.
 * It then loads the task row, the creator's name, a formatted creation date and every comment for
 * the task, and issues a fresh temporary GUID. That GUID goes back with the form as strTempGuid,
 * so OnPost can tie files uploaded under it to the saved comment id. GetReply and Display build
 * the HTML for one comment, and Display finds files by file_type -10 and the comment id that
 * OnPost writes.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.team
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class commentModel(IStringLocalizer<commentModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<commentModel> _stringLocalizer = stringLocalizer;

        /// <summary>
        /// Bound from "id" on GET and POST. With the default of 0, OnPost skips all work.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId { get; set; } = 0;

        /// <summary>
        /// When empty, OnPost inserts a new comment. Otherwise it is matched against c_temp_guid,
        /// not c_guid, to reuse an existing comment row.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strCommentGuid { get; set; } = "";

        public string strCommentToUserName = "";

        public string strName = "";

        public string strPercent = "";

        public string strDeptName = "";

        public string strCreatorName = "";

        public string strCreateDate = "";

        public string strLastProgress = "";

        [BindProperty]
        public string strCommentContent { get; set; } = "";

        public long TotalItems = 0;

        /// <summary>
        /// Set by OnGet and posted back by the form. It is stored in c_temp_guid and is the key for
        /// relinking uploaded files.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } = "";

        /// <summary>
        /// All comments of the task, newest first, filled by OnGet.
        /// </summary>
        public DataTable dtbComment = new();

        /// <summary>
        /// Raw hidden-field value. It is only used to decide whether the file relink runs.
        /// </summary>
        private string strAttachId;

        private string strFileIds;

        /// <summary>
        /// Stays 0 when cloud storage is enabled but its client status is not "1".
        /// </summary>
        public long intMaxFileSize = 0;

        public string strAttachMaxSize = "";

        public bool isPost = false;

        public string strMessage = "";

        /// <summary>
        /// Empty whenever uploads can go ahead; otherwise it holds one of two localized storage
        /// messages.
        /// </summary>
        public string strStorageError = "";

        public void OnGet()
        {
            HttpCookie();

            string strEnabled;
            DataRow drEmployee;

            // A Storage setting of "1" switches to cloud storage; the default "0" uses the local
            // attachment limits.
            strEnabled = CoreBusiness.GetSiteSetting("Storage", "0");
            if (strEnabled == "1")
            {
                string strStatus = CloudStorage.GetClientStatus();
                // Status "1" takes the limits from CloudStorage. "2" and any other value leave the
                // limits at 0 and choose between two messages.
                if (strStatus == "1")
                {
                    intMaxFileSize = CloudStorage.MaxLimit;
                    strAttachMaxSize = CloudStorage.MaxFileSize;
                    strStorageError = "";
                }
                else
                {
                    if (strStatus == "2")
                    {
                        strStorageError = _stringLocalizer["strStorageMessage1"];
                    }
                    else
                    {
                        strStorageError = _stringLocalizer["strStorageMessage2"];
                    }
                }
            }
            else
            {
                intMaxFileSize = CommonBusiness.AttachMaxSize;
                strAttachMaxSize = CommonBusiness.AttachMaxSizeName;
                strStorageError = "";
            }

            // A missing task leaves every display field empty, but the comments are still loaded.
            string strSqlTeam = "SELECT * FROM app_office_teamtask WHERE team_id=" + intTeamId;
            DataRow drTeam = CommonBusiness.SelectDataRow(strSqlTeam);
            if (drTeam != null)
            {
                strName = (string)drTeam["team_name"];
                strPercent = (string)drTeam["percent"];
                strDeptName = (string)drTeam["dept_name"];

                // from_cre holds the creator's emp_id. If no employee row matches, strCreatorName
                // stays empty.
                string strCreator = Convert.ToString(drTeam["from_cre"]);
                drEmployee = CommonBusiness.SelectDataRow("SELECT emp_name FROM app_employee WHERE emp_id=" + strCreator);
                if (drEmployee != null)
                {
                    strCreatorName = (string)drEmployee["emp_name"];
                }

                string strCreateTime = Convert.ToString(drTeam["create_time"]);
                // Needs at least 14 characters. The first four are read as the year, the next two
                // as the month and the next two as the day, rejoined with dashes before
                // formatting. Shorter values leave the date empty.
                if (strCreateTime.Length >= 14)
                {
                    strCreateDate = Format.Date(strCreateTime.Substring(0, 4) + "-" + strCreateTime.Substring(4, 2) + "-" + strCreateTime.Substring(6, 2), "yyyy-MM-dd").ToString();
                }

                strLastProgress = (string)drTeam["last_progress"];
            }

            string strSql = "SELECT * FROM app_office_teamtask_comment WHERE C_team_id=" + intTeamId + " ORDER BY c_id DESC";
            dtbComment = CommonBusiness.SelectDataTable(strSql);

            // A new GUID is made on every GET, so each page view has its own upload key.
            strTempGuid = Public.CreateGuid();
        }

        public void OnPost()
        {
            HttpCookie();

            if (intTeamId > 0)
            {
                DataRow drTeam = CommonBusiness.SelectDataRow("SELECT * FROM app_office_teamtask WHERE team_id=" + intTeamId);
                // The task must still exist before anything is written.
                if (drTeam != null)
                {
                    if (strCommentGuid == "")
                    {
                        // Values are passed as one semicolon-joined string in column order. Empty
                        // paragraphs "<p></p>" and "<p>&nbsp;</p>" are removed and the content
                        // trimmed before storing; c_del_flag starts at 0.
                        long lngCommentId = CommonBusiness.Insert("app_office_teamtask_comment", "c_guid,c_team_id,c_from_cre,c_from_dept,c_from_time,c_del_flag,c_temp_guid,c_content", Public.CreateGuid() + ";" + intTeamId + ";" + lngLoginCode + ";" + strLoginDeptCode + ";" + dbTime + ";0;" + strTempGuid + ";" + strCommentContent.Replace("<p></p>", "").Replace("<p>&nbsp;</p>", "").Trim());
                        // Insert returns the new c_id; only a positive id continues.
                        if (lngCommentId > 0)
                        {
                            // The key is built as "c_" plus the id, for example c_57 for id 57.
                            CommonBusiness.ProcGlobal("app_office_teamtask_comment", "c_" + lngCommentId, "task_handle_user_emp", lngLoginCode.ToString());

                            // The hidden field only gates the update below; which files are moved
                            // is decided by temp_guid, not by the listed ids.
                            strAttachId = Request.Form["hidAttachmentId"].ToString();
                            strFileIds = CommonBusiness.FilterString(strAttachId.Trim());
                            if (strFileIds != "")
                            {
                                // Setting file_type -10 and file_id to the comment id is exactly
                                // what Display queries later.
                                string strSql = "UPDATE app_filemng_file SET file_type=-10,file_id=" + lngCommentId + " WHERE temp_guid='" + CommonBusiness.FilterString(strTempGuid.Trim()) + "'";
                                CommonBusiness.Execute(strSql);
                            }

                            strMessage = _stringLocalizer["strContentMessage1"];
                        }
                    }
                    else
                    {
                        // Takes the newest non-deleted comment whose temporary GUID equals the
                        // posted guid. No match ends the post silently.
                        string strSqlComment = "SELECT c_id FROM app_office_teamtask_comment WHERE C_del_flag=0 AND C_temp_guid='" + CommonBusiness.FilterString(strCommentGuid) + "' ORDER BY c_id DESC";
                        DataRow drComment = CommonBusiness.SelectDataRow(strSqlComment);
                        if (drComment != null)
                        {
                            long lngCommentId = Convert.ToInt64(drComment["c_id"]);

                            if (lngCommentId > 0)
                            {
                                CommonBusiness.ProcGlobal("app_office_teamtask_comment", "c_" + lngCommentId, "task_handle_user_emp", lngLoginCode.ToString());

                                strAttachId = Request.Form["hidAttachmentId"].ToString();
                                strFileIds = CommonBusiness.FilterString(strAttachId.Trim());
                                if (strFileIds != "")
                                {
                                    string strSql = "UPDATE app_filemng_file SET file_type=-10,file_id=" + lngCommentId + " WHERE temp_guid='" + CommonBusiness.FilterString(strTempGuid.Trim()) + "'";
                                    CommonBusiness.Execute(strSql);
                                }

                                // Same relink as for a new comment, but it reports the second
                                // message.
                                strMessage = _stringLocalizer["strContentMessage2"];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Display task comment action.
        /// </summary>
        /// <param name="strGuid">Comment GUID</param>
        public string GetReply(string strGuid)
        {
            // Returns an empty string when no live comment has this guid.
            string strReply = "";

            // Looks up by c_guid, unlike OnPost, which matches the temporary GUID.
            DataRow drCommentUser = CommonBusiness.SelectDataRow("SELECT c_id,c_content,c_from_cre,c_from_time FROM app_office_teamtask_comment WHERE C_del_flag=0 AND C_guid='" + CommonBusiness.FilterString(strGuid.Trim()) + "'");
            if (drCommentUser != null)
            {
                strReply = "<div class=\"task_log_comment_reply\">\n";
                strReply = strReply + "<div class=\"comment_date\"><b>";
                // If the author is missing, only the bold tags and the time are written.
                DataRow drEmployee = CommonBusiness.SelectDataRow("SELECT emp_name FROM app_employee WHERE emp_id=" + drCommentUser["c_from_cre"]);
                if (drEmployee != null)
                {
                    strReply = strReply + drEmployee["emp_name"];
                }
                strReply = strReply + "</b> " + drCommentUser["c_from_time"] + "</div>\n";
                strReply = strReply + "<div class=\"comment_text\">";
                // Content goes through FormatExtension.FormatString, and the comment's files from
                // Display are appended inside the same comment_text div.
                strReply = strReply + FormatExtension.FormatString((string)drCommentUser["c_content"]);
                strReply = strReply + Display(drCommentUser["c_id"].ToString()) + "</div>\n";
                strReply = strReply + "</div>\n";
            }

            return strReply;
        }

        /// <summary>
        /// Display file function.
        /// </summary>
        public string Display(string attachmentId)
        {
            string strAttach = "";
            // Files linked by OnPost: file_type -10 and file_id equal to the comment id.
            DataTable dtbList = CommonBusiness.SelectDataTable("SELECT * FROM app_filemng_file WHERE file_type=-10 AND file_id='" + attachmentId + "'");
            if (dtbList.Rows.Count > 0)
            {
                for (int i = 0; i < dtbList.Rows.Count; i++)
                {
                    // Image ids run imgImage0, imgImage1 and so on. The link is the file domain,
                    // tenant, file_path, "/", file_guid and file_ext, HTML-encoded.
                    strAttach += "<span><img id=\"imgImage" + i + "\" src=\"/modules/file/images/" + ImageExtension(dtbList.Rows[i]["file_ext"].ToString()) + "\" /><a href=\"" + System.Net.WebUtility.HtmlEncode(Public.GetFileDomain() + tenant + dtbList.Rows[i]["file_path"] + "/" + dtbList.Rows[i]["file_guid"] + dtbList.Rows[i]["file_ext"]) + "\" target=\"_blank\">" + System.Net.WebUtility.HtmlEncode(dtbList.Rows[i]["file_name"].ToString()) + "</a></span>\n";
                }
            }

            // Empty when the comment has no files.
            return strAttach;
        }
    }
}
