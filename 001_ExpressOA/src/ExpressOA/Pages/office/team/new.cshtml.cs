/*
 * Creates a team from the new-team form. The GET handler only seeds the temporary upload key with
 * the "GUID" placeholder. The POST handler validates and cleans the input, inserts the team and
 * finds its id again, and passes the remaining fields to SaveTeam. It then rebinds uploads made
 * under the temporary key to the new team, queues notices for administrators and monitor
 * addresses, and records the action. Validation errors or exceptions end in strMessage instead of
 * a success text.
 */
using System.Data;
using System.Text.RegularExpressions;
using LorveRio.Security;
using ExpressOA.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Parameter = LorveRio.Security.Parameter;

namespace ExpressOA.Pages.office.team
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : EbPageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        [BindProperty]
        public String strName { get; set; }

        /// <summary>
        /// Comma-separated id lists and joined names as posted by the form; they go to SaveTeam
        /// unchanged.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ParticipatorId { get; set; }

        [BindProperty]
        public string ParticipatorName { get; set; }

        [BindProperty]
        public string ManagerId { get; set; }

        [BindProperty]
        public string ManagerName { get; set; }

        [BindProperty]
        public string strStatus { get; set; }

        [BindProperty]
        public String strCompletedPercent { get; set; }

        [BindProperty]
        public string strTeamContent { get; set; }

        /// <summary>
        /// Working values for the notice and monitor messages built in OnPost.
        /// </summary>
        private String strFromName;
        private String strMailBody;
        private String strCompanyKey;
        private String strMonitorBody;
        private String strMonitorSubject;
        private String strActionStamp;
        private String strActionCode;
        private String strActionNote;

        public long intMaxFileSize = 0L;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";

        [BindProperty]
        public string strTempGuid { get; set; } 

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The placeholder "GUID" is what the edit page's GET path replaces with a fresh GUID.
        /// </summary>
        public void OnGet()
        {
            strTempGuid = "GUID";
        }

        public void OnPost()
        {
            EBClient ebClient = null;
            IDataReader drs = null;
            IDataReader drk = null;
            // currentValue is dynamic and reused: it holds the regex matches first, and later each
            // email address read from the readers.
            dynamic currentValue = null;
            int intSummerNote;
            string strErrorNotes = "";
            // Local team id, 0 until the inserted row is found again.
            long intTeamId = 0;

            try
            {
                ebClient = BasePagePreamble(ebClient);

                Parameter monitorParam = new Parameter("smtp_monitoremail", EbDataTypes.Text, ebSecurity.CompanyInfo.monitorSMTPemail);

                if (ebClient != null)
                {
                    set_Monitor_Parameter(ref ebClient, monitorParam);
                }

                strName = System.Web.HttpUtility.HtmlEncode((strName ?? "").Trim());
                strCompletedPercent = (strCompletedPercent ?? "").Trim();
                // The name and content are cleaned the same way as on the edit page. Content with
                // "note-editable" goes through HtmlSanitizer keeping class attributes; other
                // content is encoded whole.
                intSummerNote = (strTeamContent ??= "").IndexOf("note-editable");

                if (intSummerNote == -1)
                {
                    strTeamContent = System.Web.HttpUtility.HtmlEncode(strTeamContent);
                }
                else
                {
                    Ganss.Xss.HtmlSanitizer sanitizer = new();
                    sanitizer.AllowedAttributes.Add("class");
                    strTeamContent = sanitizer.Sanitize(strTeamContent);
                }
                if (strName.Length == 0) strErrorNotes += "Name cannot be empty.".Translate(ebClient, this) + "<br />";

                // The anchored digit pattern plus the range check below accept only 0 to 100;
                // "101" and "7x" each add a message.
                currentValue = Regex.Matches(strCompletedPercent, "^\\d+$");

                if (currentValue.Count != 1)
                {
                    strErrorNotes += "Completed Percent is not valid.".Translate(ebClient, this) + "<br />";
                }
                else
                {
                    if ((int.Parse(strCompletedPercent) < 0) || (int.Parse(strCompletedPercent) > 100))
                    {
                        strErrorNotes += "Completed Percent must be 0-100.".Translate(ebClient, this) + "<br />";
                    }
                }

                if (strErrorNotes.Length > 0)
                {
                    strMessage = strErrorNotes;
                    return;
                }

                (_, intMaxFileSize) = GetStorageData(ref ebClient, "attach_maxsize", "100000", "aws_1");

                if (ebClient != null)
                {
                    // The inserted id is not kept, so the select that follows recovers it as the
                    // highest id with the same encoded name, escaped content and creator. With no
                    // match, intTeamId stays 0 and the later steps use 0.
                    ExecuteNonQuery(ref ebClient, "insert into team (id, subject, team_content, createdby, createdtime) values ", " (" + ebClient.EB_NextId("team", true), ", '" + strName + "', '" + strTeamContent.Replace("'", "''") + "', '" + CurrentUser(ebClient) + "', now())");

                    Query(ref ebClient, ref drs, "select max(id) as maxid from team ", " where eb_del = 'F' and subject = '", strName, "' and team_content = '", strTeamContent.Replace("'", "''"), "' and createdby = '", CurrentUser(ebClient), "'");
                }

                if (drs != null && drs.Read())
                {
                    intTeamId = drs.GetInt64(0);
                }
                drs?.Close();

                // SaveTeam receives the fields the insert did not write, such as percent, status
                // and the people lists.
                SaveTeam(ref ebClient, intTeamId, strName, strTeamContent, ToId, strCompletedPercent, strStatus, ParticipatorId, ParticipatorName, ManagerId, ManagerName);

                // Delete the old attachment image with same team id if exists
                // Because there is an issue when using add new team page
                if (ebClient != null)
                {
                    // Soft-deleting the existing rows for this id must run before the relink
                    // below; in the other order the newly linked uploads would be marked deleted
                    // too.
                    ExecuteNonQuery(ref ebClient, "update attach set eb_del = 'T' where eb_del = 'F' and tbl_name = 'Team' and tbl_id = ", intTeamId);
                }

                // Update the temp image
                if (!string.IsNullOrEmpty(strTempGuid))
                {
                    // Every attach row of table "Team" under the temporary key gets the new id,
                    // whoever uploaded it.
                    if (ebClient != null)
                        ExecuteNonQuery(ref ebClient, "Update attach set tbl_id = @NewteamId WHERE tbl_name = 'Team' AND file_guid = @fileGuid ",
                            new Parameter("NewteamId", EbDataTypes.Int32, intTeamId),
                            new Parameter("fileGuid", EbDataTypes.Text, strTempGuid));
                }

                if (ebClient != null)
                {

                    // Administrators in the "Staff Affairs" group each get one queued message, and
                    // empty emails are skipped.
                    Query(ref ebClient, ref drs, "select coalesce(id, 0), coalesce(email, '') from eb_users ", " where eb_del = 'F' and eb_iscomputationsdisabled = 'F' and eb_role = 'Administrators' and email in (select email from eb_usergroup_members where eb_del = 'F' and usergroupid = 'Staff Affairs' and email = eb_users.email)");

                    if (drs != null)
                    {
                        while (drs.Read())
                        {
                            currentValue = drs.GetString(1);

                            if (currentValue.Length > 0)
                            {
                                strFromName = "";
                                strMailBody = "*** Collaboration/Office Automation ***" + "<br />" + "Team ID: " + intTeamId + "<br />" + "Team Name: " + strName + "<br />" + "Creator: " + CurrentUser(ebClient);

                                ExecuteNonQuery(ref ebClient, "insert into eb_messagequeue (refid,message_type,createdby,createdtime,fromaddress,toaddress,ebsubject,message,eb_loc_id,eb_round,eb_src_eb_del_msg_id,eb_src_eb_crt_msg_id) values (0, 4, '", CurrentUser(ebClient) + "', now(), '" + CompanyName(ebSecurity, strFromName) + " <" + strMailBody + ">" + "', '" + currentValue + "', 'System Message: Collaboration/Office Automation', '" + strMailBody.Replace("'", "''") + "', " + DatabaseRow("eb_location", 2, ebSecurity.LocationInfo.strLocId) + ", 0, 0, 0);");
                            }
                        }
                    }
                    drs?.Close();

                    // Monitors
                    drk = SendMailMonitor(ref ebClient, "WEB061");

                    if (drk != null)
                    {
                        while (drk.Read())
                        {

                            currentValue = drk.GetString(0);

                            // A non-empty address gets the English subject and body. An empty
                            // value queues the same details with the alternate-language text. Both
                            // bodies include the encoded or sanitized content, with quotes
                            // escaped.
                            if (currentValue.Length > 0)
                            {

                                strMonitorBody = "*** Monitor Email ***" + "<br />" + "客户端地址: " + pgRemoteAddress(Request) + ", HTTP_USER_AGENT: " + Request.Headers["User-Agent"].ToString() + "<br />" + "来源页面: " + HttpContext.Request.GetDisplayUrl().ToLower() + "<br />" + "用户ID: " + CurrentUser(ebClient) + "<br />" + "博客ID: " + intTeamId + "<br />" + "标题: " + strName + "<br />" + "内容: " + strTeamContent;
                                strMonitorSubject = "Monitor Email: Blog: Create: By: " + CurrentUser(ebClient) + " (" + pgRemoteAddress(Request) + ")";

                                ExecuteNonQuery(ref ebClient, "insert into eb_messagequeue (refid,message_type,createdby,createdtime,fromaddress,toaddress,ebsubject,message,eb_loc_id,eb_round,eb_src_eb_del_msg_id,eb_src_eb_crt_msg_id) values (0, 4, '", CurrentUser(ebClient), "', now(), '" + monitorParam.ParameterValue + "', '" + currentValue + "', '" + strMonitorSubject.Replace("'", "''") + "', '" + strMonitorBody.Replace("'", "''") + "', " + DatabaseRow("eb_location", 2, ebSecurity.LocationInfo.strLocId) + ", 0, 0, 0);");
                            }
                            else
                            {

                                strMonitorBody = "*** 监控邮件 ***" + "<br />" + "客户端地址: " + pgRemoteAddress(Request) + ", HTTP_USER_AGENT: " + Request.Headers["User-Agent"].ToString() + "<br />" + "来源页面: " + HttpContext.Request.GetDisplayUrl().ToLower() + "<br />" + "用户ID: " + CurrentUser(ebClient) + "<br />" + "博客ID: " + intTeamId + "<br />" + "标题: " + strName + "<br />" + "内容: " + strTeamContent;
                                strMonitorSubject = "监控邮件: 博客: 创建: 用户: " + CurrentUser(ebClient) + " (" + pgRemoteAddress(Request) + ")";

                                ExecuteNonQuery(ref ebClient, "insert into eb_messagequeue (refid,message_type,createdby,createdtime,fromaddress,toaddress,ebsubject,message,eb_loc_id,eb_round,eb_src_eb_del_msg_id,eb_src_eb_crt_msg_id) values (0, 4, '", CurrentUser(ebClient), "', now(), '" + monitorParam.ParameterValue + "', '" + currentValue + "', '" + strMonitorSubject.Replace("'", "''") + "', '" + strMonitorBody.Replace("'", "''") + "', " + DatabaseRow("eb_location", 2, ebSecurity.LocationInfo.strLocId) + ", 0, 0, 0);");
                            }
                        }
                    }
                    drk?.Close();

                    // Fixed stamp and code identify this create action to pgCountAction.
                    strActionStamp = "0000000000000000 9F2F 110707";

                    strActionCode = "U201" + "9774" + "6711011514551981";

                    pgCountAction(ref ebClient, "U2U00276", "cs", strActionCode, strActionStamp, "Web", Request.Headers["User-Agent"].ToString(), pgRemoteAddress(Request), CurrentUser(ebClient), CompanyName(ebSecurity, strCompanyKey), "", HttpContext.Request.GetDisplayUrl().ToLower());
                }

                // Reached only when no step threw; otherwise the catch sets strMessage to the
                // error text instead.
                strMessage = "The team has been successfully created.\nYou will back to last page in 1 second...";
            }
            catch (Exception ex)
            {
                strMessage = Validation_Error(ex, Request);
            }
            finally
            {
                // The single reader is passed in every reader slot of Final.
                Final(ebClient, drs, drs, drs, drs, drs, drs);
            }
        }
    }
}
