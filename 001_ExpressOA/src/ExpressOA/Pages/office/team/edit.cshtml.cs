/*
 * Backs the team edit page. The GET handler loads an existing team's content, progress, creator
 * and manager details, and its recipient, participant and manager lists into the form properties.
 * Without a positive id it instead clears temporary uploads and redirects to the index page. The
 * POST handler trims, encodes and validates the name, content and completion percent, then either
 * inserts a new team and queues notices or passes every field to SaveTeam. A third handler deletes
 * a temporary or attached file and answers with a short JSON string. Each handler opens its client
 * through BasePagePreamble and hands the client and its readers to Final when done.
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
    /// <summary>
    /// Page model for editing one team; bound properties carry form values both ways, while the
    /// private fields hold creator and manager details looked up in OnGet.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : EbPageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        /// <summary>
        /// Team id from the "id" value, also bound on GET; above zero it selects the edit path in
        /// OnGet, and zero makes OnPost insert a new team.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        [BindProperty]
        public String strName { get; set; }

        /// <summary>
        /// Comma-terminated list of recipient ids built in OnGet from team_outbox rows, e.g.
        /// "3,9,", paired with the comma-and-space joined names in ToName.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToName { get; set; }

        /// <summary>
        /// Same id and name format as ToId and ToName, built from team_participators; ManagerId and
        /// ManagerName follow it for team_managers.
        /// </summary>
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
        /// Stored team content loaded in OnGet, kept apart from strTeamContent, which carries the
        /// posted editor content.
        /// </summary>
        [BindProperty]
        public string strTeamContentTemplate { get; set; }

        /// <summary>
        /// Creator and manager user ids read from the team row; they drive the two eb_users lookups
        /// that fill the name, email and tooltip fields below.
        /// </summary>
        private long creatorId;
        private long managerUserId;
        private String creatorName;
        private String creatorEmail;
        private String editorRole;
        private String creatorEmailTip;
        private String managerFullName;
        private String managerEmail;
        private String managerNote;
        private String managerEmailTip;
        private String rowName;
        private String strUrl;
        private String strUrlPrefix;
        private String strReturnUrl;

        public string strAttach;
        /// <summary>
        /// Maximum attachment size from GetStorageData, turned into the "(Max. nMB)" label by
        /// dividing by 1,000,000.
        /// </summary>
        public long intMaxFileSize = 0L;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";

        /// <summary>
        /// Temporary upload key for files uploaded before a team is saved; OnGet empties it when no
        /// temporary image exists.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } 

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Work runs only when Page_IsPostBack reports a first load. Each reader is closed right
        /// after use and passed again to Final in the finally block, so an exception at any step
        /// still reaches Final and leaves its text in strMessage.
        /// </summary>
        public void OnGet()
        {
            EBClient ebClient = null;
            IDataReader drv = null;
            IDataReader drc = null;
            IDataReader drd = null;
            IDataReader dra = null;
            IDataReader drattach = null;
            long intCount = 0;
            try
            {
                // BasePagePreamble supplies the client; most later database calls check it for
                // null, so a missing client leaves fields unset instead of throwing.
                ebClient = BasePagePreamble(ebClient);

                if (!Page_IsPostBack(ebClient))
                {
                    gclTitle = "Team";
                    gclNoPermission = "You don't have permission to edit this team";
                    if (ebClient != null) Page_IsAdmin(ebClient);

                    strStorageError = Get_Storage_Error(ref ebClient);

                    if (ebClient != null)
                    {
                        (strAttach, intMaxFileSize) = GetStorageData(ref ebClient, "attach_maxsize", "100000", "aws_1");

                        if (intMaxFileSize > 0)
                        {
                            // Integer division drops the fraction: 5,500,000 shows "(Max. 5MB)",
                            // and any value below 1,000,000 shows "(Max. 0MB)".
                            strAttachMaxSize = "(Max. " + (intMaxFileSize / 1000000) + "MB)";
                        }
                    }

                    if(intTeamId > 0)
                    {
                        if (ebClient != null)
                        {
                            // These three queries run before any reader is consumed, so three
                            // readers are open at once; each is read for its first row further
                            // down.
                            Query(ref ebClient, ref drc, "select coalesce(team_content, '') as team_content from team ", " WHERE eb_del = 'F' and id = ", intTeamId);
                            Query(ref ebClient, ref drd, "select coalesce(title, '') as name, completed_percent, coalesce(status, 'Not Started') as status from team_progress ", " WHERE eb_del = 'F' and team_id = ", intTeamId);

                            Query(ref ebClient, ref drv, "select creator, manager, createdby, createdtime from team ", " WHERE eb_del = 'F' and id = ", intTeamId);
                        }

                        if (drv != null)
                        {
                            // The result of Read is not checked, so only the first row is used and
                            // the team row must exist.
                            drv.Read();
                            creatorId = drv.GetInt64(0);
                            managerUserId = drv.GetInt64(1);
                        }
                        drv?.Close();

                        if (ebClient != null)
                        {
                            (strTempGuid, intCount) = GetTempImage(ref ebClient);
                        }

                        // A zero count means no temporary image is held for this page, so the key
                        // is cleared before the form renders.
                        if (intCount == 0) strTempGuid = "";

                        if (drc != null)
                        {
                            drc.Read();
                            strTeamContentTemplate = drc.GetString(0);
                        }
                        drc?.Close();

                        if (drd != null)
                        {
                            drd.Read();
                            strName = drd.GetString(0);
                            // completed_percent is read as a 32-bit integer and kept as text for
                            // the form field, e.g. 40 becomes "40".
                            strCompletedPercent = drd.GetInt32(1).ToString();
                            strStatus = drd.GetString(2);
                        }
                        drd?.Close();

                        if (ebClient != null)
                        {
                            Query(ref ebClient, ref dra, "select coalesce(fullname, ''), coalesce(email, '') from eb_users ", " where eb_del = 'F' and eb_iscomputationsdisabled = 'F' and id = ", creatorId);
                        }

                        if (dra != null)
                        {
                            dra.Read();

                            creatorName = dra.GetString(0);
                            creatorEmail = dra.GetString(1);

                            // The tooltip depends only on whether the coalesced email is empty;
                            // the manager below follows the same rule.
                            if (creatorEmail.Length == 0)
                            {
                                creatorEmailTip = "No email address is filled";
                            }
                            else
                            {
                                creatorEmailTip = "Click to send email";
                            }
                        }
                        dra?.Close();

                        if (ebClient != null)
                        {

                            // dra is reused for each later lookup, which works only because it was
                            // closed just before.
                            Query(ref ebClient, ref dra, "select coalesce(fullname, ''), coalesce(email, '') from eb_users ", " where eb_del = 'F' and eb_iscomputationsdisabled = 'F' and id = ", managerUserId);
                        }

                        if (dra != null)
                        {
                            dra.Read();

                            managerFullName = dra.GetString(0);
                            managerEmail = dra.GetString(1);

                            if (managerEmail.Length == 0)
                            {
                                managerEmailTip = "No email address is filled";
                            }
                            else
                            {
                                managerEmailTip = "Click to send email";
                            }
                        }
                        dra?.Close();

                        if (ebClient != null)
                        {

                            Query(ref ebClient, ref dra, "select coalesce(from_id, 0), coalesce(from_name, '') from team_outbox ", " where eb_del = 'F' and team_id = ", intTeamId);
                        }

                        // Reset before reading so the lists hold only this team's rows, whatever
                        // was bound earlier.
                        ToId = "";
                        ToName = "";

                        if (dra != null)
                        {
                            // Rows with an empty name are skipped together with their id. Example:
                            // rows (3,"A"), (7,""), (9,"B") give ToId "3,9," and ToName "A, B".
                            while (dra.Read())
                            {

                                rowName = dra.GetString(1);

                                if (rowName.Length > 0)
                                {
                                    ToId += dra.GetInt64(0).ToString() + ',';

                                    if (ToName != "") ToName += ", ";
                                    ToName += rowName;
                                }
                            }
                        }
                        dra?.Close();

                        // Only the recipient list gets this fallback; empty participator and
                        // manager lists stay empty strings.
                        if (ToName == "") ToName = "No Name";

                        if (ebClient != null)
                        {
                            Query(ref ebClient, ref dra, "select coalesce(user_id, 0), coalesce(user_name, '') from team_participators ", " where eb_del = 'F' and team_id = ", intTeamId);
                        }

                        ParticipatorId = "";
                        ParticipatorName = "";

                        if (dra != null)
                        {
                            while (dra.Read())
                            {

                                rowName = dra.GetString(1);

                                if (rowName.Length > 0)
                                {
                                    ParticipatorId += dra.GetInt64(0).ToString() + ',';

                                    if (ParticipatorName != "") ParticipatorName += ", ";
                                    ParticipatorName += rowName;
                                }
                            }
                        }
                        dra?.Close();

                        if (ebClient != null)
                        {
                            Query(ref ebClient, ref dra, "select coalesce(user_id, 0), coalesce(user_name, '') from team_managers ", " where eb_del = 'F' and team_id = ", intTeamId);
                        }

                        ManagerId = "";
                        ManagerName = "";

                        if (dra != null)
                        {
                            while (dra.Read())
                            {

                                rowName = dra.GetString(1);

                                if (rowName.Length > 0)
                                {
                                    ManagerId += dra.GetInt64(0).ToString() + ',';

                                    if (ManagerName != "") ManagerName += ", ";
                                    ManagerName += rowName;
                                }
                            }
                        }
                        dra?.Close();
                    }
                    else
                    {
                        // The literal "GUID" is the placeholder the new-team page sets; it is
                        // swapped for a fresh GUID before the lookup.
                        if (strTempGuid == "GUID")
                        {
                            strTempGuid = Guid.NewGuid().ToString();
                        }

                        if (!string.IsNullOrEmpty(strTempGuid))
                        {
                            if (ebClient != null)
                            {

                                (drattach, intCount) = GetTempImage(ref ebClient, strTempGuid);
                            }

                            // Leftover temporary images stored under the key are deleted before
                            // the redirect.
                            if (intCount > 0) DeleteTempImage(ref ebClient, strTempGuid);
                        }

                        strUrl = Request.GetDisplayUrl().ToLower();

                        strUrlPrefix = strUrl.Substring(strUrl.IndexOf("office/team/edit") - 4, 3);

                        if (strUrlPrefix == "new")
                        {
                            // For the "new" prefix, the text "new/edit" is replaced by "index".
                            // Otherwise "/edit" becomes "/index", e.g. ".../office/team/edit?id=0"
                            // turns into ".../office/team/index?id=0".
                            strUrl = strUrl.Replace(strUrlPrefix + "/edit", "index");
                        }
                        else
                        {
                            strUrl = strUrl.Replace("/edit", "/index");
                        }

                        // The redirect target is lowercase, because the URL was lowercased when
                        // read.
                        Response.Redirect(strUrl);
                    }
                }
            }
            catch (Exception e) 
            {
                // The text built from the exception is exposed through strMessage for the page to
                // show.
                strMessage = Validation_Error(e, Request);
            }
            finally
            {
                Final(ebClient, drv, drc, drd, dra, drattach);
            }
        }

        /// <summary>
        /// Input is cleaned and validated first. If there are errors, the handler returns with the
        /// collected messages before any write, so only valid input reaches the insert or SaveTeam.
        /// </summary>
        public void OnPost()
        {
            EBClient ebClient = null;
            IDataReader drs = null;
            dynamic percentMatches = null;
            int intSummerNote;
            String strErrorNotes = "";
            String strEmail;
            String strFromName;
            String strMailBody;
            String strActionStamp;
            String strActionCode;

            try
            {
                ebClient = BasePagePreamble(ebClient);

                // The monitor address parameter is built from company settings and registered on
                // the client before any other work.
                Parameter monitorParam = new Parameter("smtp_monitoremail", EbDataTypes.Text, ebSecurity.CompanyInfo.monitorSMTPemail);

                if (ebClient != null)
                {
                    set_Monitor_Parameter(ref ebClient, monitorParam);
                }

                // The name is trimmed and HTML-encoded, so the insert and the id lookup below both
                // use the encoded form.
                strName = System.Web.HttpUtility.HtmlEncode((strName ?? "").Trim());
                strCompletedPercent = (strCompletedPercent ?? "").Trim();
                // Content containing the "note-editable" marker is treated as editor HTML and
                // passed through HtmlSanitizer with class attributes allowed. Any other content is
                // HTML-encoded whole, so its tags show as text.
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

                // The anchored pattern matches once only for a string of digits, so "40" passes
                // while "", "-5", "4.5" and "40%" fail. A digit string too long for int makes
                // int.Parse throw, which lands in the catch.
                percentMatches = Regex.Matches(strCompletedPercent, "^\\d+$");

                if (percentMatches.Count != 1)
                {
                    strErrorNotes += "Completed Percent is not valid.".Translate(ebClient, this) + "<br />";
                }
                else
                {
                    // Digits alone cannot be negative, so in practice this catches values over
                    // 100, such as "150".
                    if ((int.Parse(strCompletedPercent) < 0) || (int.Parse(strCompletedPercent) > 100))
                    {
                        strErrorNotes += "Completed Percent must be 0-100.".Translate(ebClient, this) + "<br />";
                    }
                }

                // Errors are joined with "<br />" and shown together; for example, an empty name
                // plus "abc" yields two lines.
                if (strErrorNotes.Length > 0)
                {
                    strMessage = strErrorNotes;
                    return;
                }

                (strAttach, intMaxFileSize) = GetStorageData(ref ebClient, "attach_maxsize", "100000", "aws_1");

                if (intTeamId == 0)
                {
                    if (ebClient != null)
                    {
                        // The new row gets its id from EB_NextId. That id is not kept, so the
                        // following select finds it again as the highest id with the same subject,
                        // content and creator.
                        ExecuteNonQuery(ref ebClient, "insert into team (id, subject, team_content, createdby, createdtime) values ", " (" + ebClient.EB_NextId("team", true), ", '" + strName + "', '" + strTeamContent.Replace("'", "''") + "', '" + CurrentUser(ebClient) + "', now())");

                        Query(ref ebClient, ref drs, "select max(id) as maxid from team ", " where eb_del = 'F' and subject = '", strName, "' and team_content = '", strTeamContent.Replace("'", "''"), "' and createdby = '", CurrentUser(ebClient), "'");
                    }

                    // If no row matches, intTeamId stays 0 and the notices below carry 0.
                    if (drs != null && drs.Read())
                    {
                        intTeamId = drs.GetInt64(0);
                    }
                    drs?.Close();

                    if (ebClient != null)
                    {

                        // Recipients are administrators whose email is also listed in the "Staff
                        // Affairs" user group; one message queue row is inserted for each
                        // non-empty email.
                        Query(ref ebClient, ref drs, "select coalesce(id, 0), coalesce(email, '') from eb_users ", " where eb_del = 'F' and eb_iscomputationsdisabled = 'F' and eb_role = 'Administrators' and email in (select email from eb_usergroup_members where eb_del = 'F' and usergroupid = 'Staff Affairs' and email = eb_users.email)");
                    }

                    if (drs != null)
                    {
                        while (drs.Read())
                        {

                            strEmail = drs.GetString(1);

                            if (strEmail.Length > 0)
                            {

                                strFromName = "";
                                strMailBody = "*** Collaboration/Office Automation ***" + "<br />" + "小组ID: " + intTeamId + "<br />" + "小组名称: " + strName + "<br />" + "创建者: " + CurrentUser(ebClient);

                                ExecuteNonQuery(ref ebClient, "insert into eb_messagequeue (refid,message_type,createdby,createdtime,fromaddress,toaddress,ebsubject,message,eb_loc_id,eb_round,eb_src_eb_del_msg_id,eb_src_eb_crt_msg_id) values (0, 4, '", CurrentUser(ebClient) + "', now(), '" + CompanyName(ebSecurity, strFromName) + " <" + strMailBody + ">" + "', '" + strEmail + "', 'System Message: Collaboration/Office Automation', '" + strMailBody.Replace("'", "''") + "', " + DatabaseRow("eb_location", 2, ebSecurity.LocationInfo.strLocId) + ", 0, 0, 0);");
                            }
                        }
                    }
                    drs?.Close();

                    // Fixed stamp and code passed to pgCountAction to record this create action.
                    strActionStamp = "0000000000000000 3404 091213";

                    strActionCode = "U201" + "3121" + "3408083111578762";

                    if (ebClient != null)
                    {

                        pgCountAction(ref ebClient, "U2U00361", "cs", strActionCode, strActionStamp, "Web", Request.Headers["User-Agent"].ToString(), pgRemoteAddress(Request), CurrentUser(ebClient), "teamZA", "", HttpContext.Request.GetDisplayUrl().ToLower());
                    }

                    strMessage = "The team has been successfully created.\nYou will back to last page in 1 second...";
                }
                else
                {
                    // Existing teams go through SaveTeam with every posted field; unlike the
                    // create path, no notices or action record are written here.
                    SaveTeam(ref ebClient, intTeamId, strName, strTeamContent, ToId, strCompletedPercent, strStatus, ParticipatorId, ParticipatorName, ManagerId, ManagerName);
                    strMessage = "The team has been successfully updated.\nYou will back to last page in 1 second...";
                }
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

        /// <summary>
        /// Returns the JSON string "result,message". The result is 1 after a delete and 0
        /// otherwise, and the message part stays empty, so replies are "1," or "0,". An exception
        /// ends processing with the result reached so far and no message.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            EBClient ebClient = null;
            IDataReader drh = null;
            IDataReader drf = null;
            IDataReader drattach = null;
            int intProcessResult = 0;
            String strProcessMsg = "";

            try
            {
                ebClient = BasePagePreamble(ebClient);

                if (ebClient != null)
                {
                   (drh, intTeamId) = GetRecordByType(ref ebClient, 6);
                }

                if (drh != null)
                {
                    drh.Read();
                }
                drh?.Close();

                // The temporary key comes from the temp_guid query value; an absent value gives an
                // empty string.
                strTempGuid = Request.Query["temp_guid"].ToString();

                long intCount = 0;
                if (ebClient != null)
                {
                    (drf, intCount) = GetTempFile(ref ebClient, strTempGuid);
                }

                String strProgress = "";

                // Temporary files take priority: when any exist, only the first one's path, from
                // column 1, is deleted.
                if (intCount > 0)
                {
                    drf.Read();

                    if (this.DeleteFile(drf.GetString(1)))
                    {
                        intProcessResult = 1;
                    }
                }
                else if (intCount == 0)
                {
                    (drf, intCount) = Get_Attach_Record(ref ebClient, intTeamId);

                    if (intCount == 1)
                    {
                        drf.Read();

                        if (this.DeleteFile(drf.GetString(1))) intProcessResult = 1;
                    }
                    else
                    {
                        strStorageError = Get_Storage_Error(ref ebClient);

                        if (ebClient != null)
                        {
                            set_Storage_Parameters(ref ebClient, "attach_status", "S");

                            // Every live attachment of the team is removed from disk, oldest
                            // first. Each path joins the current directory, the storage prefix in
                            // strAttach and the name in column 2; a failed delete is noted in
                            // strProgress and the loop goes on.
                            Query(ref ebClient, ref drattach, "select * from attach where eb_del = 'F' and tbl_name = 'Team' and tbl_id = ", intTeamId, " Order by create_time", "");

                            String strFile;
                            String strFilePath;
                            while (drattach.Read())
                            {
                                strFile = drattach.GetString(2);

                                strFilePath = System.IO.Path.Combine(Environment.CurrentDirectory, strAttach + strFile);

                                try
                                {
                                    System.IO.File.Delete(strFilePath);
                                }
                                catch (Exception e)
                                {
                                    strProgress += "Exception delete file: " + e.ToString() + "<br />";
                                }
                            }
                            drattach.Close();

                            // All the team's attachment rows are then marked deleted, however many
                            // disk deletes failed, and the result becomes 1.
                            ExecuteNonQuery(ref ebClient, "update attach set eb_del = 'T' where tbl_name = 'Team' and tbl_id = ", intTeamId);
                        }

                        intProcessResult = 1;
                    }
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                Final(ebClient);
            }

            return new JsonResult(intProcessResult + "," + strProcessMsg);
        }
    }
}
