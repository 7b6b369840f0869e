/*
 * Deletes a team task on POST: it loads the task row by id and lets the call proceed only for the
 * creator, a user listed in the task's recipients, or an admin. An allowed delete first passes
 * each stored attachment of the task and of its log entries to DisplayStorage with "Delete". It
 * then removes the comment-linked file records, the task, its logs and its comments in one batch.
 * A missing task, or a caller without rights, is sent back to the list page with the current pager
 * value.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.team
{
    [Authorize]
    public partial class deleteModel(IStringLocalizer<deleteModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer = stringLocalizer;

        /// <summary>
        /// Bound from the form or query string as id, so it is also filled on GET; it stays 0 when
        /// the request carries no id.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId { get; set; } = 0;

        /// <summary>
        /// Used only in the redirect URL, so the list reopens at the same page.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public int intPage { get; set; } = 1;

        public string strMessage { get; set; } = "";

        private long lngCreator = 0;

        private string strToCre = "";

        public void OnPost()
        {
            HttpCookie();

            string strSql = "SELECT * FROM app_office_teamtask WHERE team_id=" + intTeamId;
            DataRow drTeam = CommonBusiness.SelectDataRow(strSql);

            if (drTeam != null)
            {
                lngCreator = Convert.ToInt64(drTeam["from_cre"]);
                strToCre = (string)drTeam["to_cre"];

                // Recipients are semicolon-separated, and the list is padded with semicolons so
                // only whole ids match; with to_cre "5;12;30", login 12 finds ";12;" in
                // ";5;12;30;", while login 1 finds no ";1;".
                if (lngCreator == lngLoginCode || (";" + strToCre + ";").IndexOf(";" + lngLoginCode + ";") >= 0 || CoreBusiness.IsUserAdmin())
                {
                    // team_attach holds comma-separated file ids, and each trimmed id is deleted
                    // from storage one by one.
                    string strFileId = CommonBusiness.FilterString(((string)drTeam["team_attach"]).Trim());
                    if (strFileId != "")
                    {
                        string[] strAttachment = strFileId.Split(",");
                        for (int i = 0; i < strAttachment.Length; i++)
                        {
                            CommonBusiness.DisplayStorage(CommonBusiness.FilterString(strAttachment[i].Trim()), "Delete");
                        }
                    }

                    // Each log row's task_attach is split and deleted the same way as the task's
                    // own attachments.
                    DataTable dtbTaskLog = CommonBusiness.SelectDataTable("SELECT * FROM app_office_teamtask_log WHERE team_id=" + intTeamId);
                    if (dtbTaskLog.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtbTaskLog.Rows.Count; i++)
                        {
                            string strTaskLogAttach = CommonBusiness.FilterString(((string)dtbTaskLog.Rows[i]["task_attach"]).Trim());
                            if (strTaskLogAttach != "")
                            {
                                string[] strAttachment = strTaskLogAttach.Split(",");
                                for (int j = 0; j < strAttachment.Length; j++)
                                {
                                    CommonBusiness.DisplayStorage(CommonBusiness.FilterString(strAttachment[j].Trim()), "Delete");
                                }
                            }
                        }
                    }

                    // The file delete comes first because its subquery reads
                    // app_office_teamtask_comment, and those rows are removed later in the same
                    // batch.
                    strSql = "DELETE FROM app_filemng_file WHERE file_type=-10 AND file_id IN (SELECT c_id FROM app_office_teamtask_comment WHERE c_team_id=" + intTeamId + ");\n"
+ "DELETE FROM app_office_teamtask WHERE team_id=" + intTeamId + ";\n"
+ "DELETE FROM app_office_teamtask_log WHERE team_id=" + intTeamId + ";\n"
+ "DELETE FROM app_office_teamtask_comment WHERE c_team_id=" + intTeamId + ";\n";
                    CommonBusiness.Execute(strSql);
                }
                else
                {
                    strMessage = _stringLocalizer["strMessageNoPermission"];

                    Response.Redirect("./?pager=" + intPage);
                    Response.End();
                }
            }
            else
            {
                // No task row was found for this id, so nothing is deleted.
                Response.Redirect("./?pager=" + intPage);
                Response.End();
            }
        }
    }
}
