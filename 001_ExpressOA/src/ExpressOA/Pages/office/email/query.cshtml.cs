/*
 * Backs the mail search page. GET restores the last criteria from the encrypted query_email cookie
 * and fills in defaults: type and read flag 0, and a range from 30 days ago to tomorrow. Unless a
 * goback value is present, GET also deletes both query cookies. POST saves the criteria into
 * query_email for 60 minutes and turns them into SQL fragments for received and sent mail. It then
 * assembles an inbox query (received mail plus a union of the user's own ToTypes 3 mail) and an
 * outbox query, counts results for the navigation title, stores the inbox SQL in query_email2 and
 * loads both result tables.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.email
{
	[ValidateAntiForgeryToken]
	[Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public bool isPost = false;

        /// <summary>
        /// Bound from the posted form; on GET these fields are filled from the query_email cookie
        /// instead.
        /// </summary>
        [BindProperty]
        public string strType { get; set; } = string.Empty;
        [BindProperty]
        public string strReadFlag { get; set; } = string.Empty;
        [BindProperty]
        public string strBeginDate { get; set; } = string.Empty;
        [BindProperty]
        public string strEndDate { get; set; } = string.Empty;
        [BindProperty]
        public string? ToId { get; set; }
        [BindProperty]
        public string strSubject { get; set; } = string.Empty;
        [BindProperty]
        public string strAttachmentName { get; set; } = string.Empty;

        /// <summary>
        /// Result counts and tables; both tables start with the EmailData structure so the view can
        /// read them before any search has run.
        /// </summary>
        public int InboxTotalItems = 0;
        public DataTable dtbInbox = MyModelExtend.GetStructure<EmailData>();
        public int OutboxTotalItems = 0;
        public DataTable dtbOutbox = MyModelExtend.GetStructure<EmailData>();
        public string strNavTitle = string.Empty;
		/// <summary>
		/// True when the request carries a goback query value, which keeps the saved query cookies.
		/// </summary>
		public bool isGoBack=false;
        public string strMessage = string.Empty;
		public void OnGet()
		{
            if (string.IsNullOrEmpty(MyAuth.GetSignature("admin")))
            {   //没有登陆用户，请重新登陆
                HttpContext.Session.Clear();
                MyHttpContext.Redirect($"/Account/Signin?redirect={HttpUtility.UrlEncode(MyHttpContext.Current.Request.GetEncodedUrl())}");
                return;
            }

            if (string.IsNullOrEmpty(MyAuth.GetSignature("email")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }
            isPost = false;

            // The cookie holds seven fields joined by ## in this order: type, read flag, begin
            // date, end date, ToId, subject, attachment name. The order must match the value
            // written in OnPost.
            if (Request.Cookies["query_email"] !=null)
			{
                string str = MyCookie.DecryptString(Request.Cookies["query_email"]);
                string[] strTemp = Regex.Split(str, "##");

                // Indexing assumes all seven parts are present in the split result.
                strType = strTemp[0];
                strReadFlag = strTemp[1];
                strBeginDate = strTemp[2];
                strEndDate = strTemp[3];
                ToId = strTemp[4];
                strSubject = strTemp[5];
                strAttachmentName = strTemp[6];
            }

            if (string.IsNullOrEmpty(strType))
                strType = "0";

            if (string.IsNullOrEmpty(strReadFlag))
                strReadFlag = "0";

            // A saved begin date is reparsed to yyyy-MM-dd; when none is saved, the date 30 days
            // before today is used.
            if (string.IsNullOrEmpty(strBeginDate))
                strBeginDate = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd");
            else
                strBeginDate = DateTime.Parse(strBeginDate).ToString("yyyy-MM-dd");

            // The end date is shown one day after the saved value, and an empty value becomes
            // tomorrow. With the exclusive SendTime < end test in OnPost, today's mail falls
            // inside the range.
            if (string.IsNullOrEmpty(strEndDate))
                strEndDate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            else
                strEndDate = DateTime.Parse(strEndDate).AddDays(1).ToString("yyyy-MM-dd");


            // Without goback both query cookies are removed, so a fresh visit starts from the
            // defaults next time.
            if (!string.IsNullOrEmpty(Request.Query["goback"]))
			{
                isGoBack = true;
			}
            else
			{
                Response.Cookies.Delete("query_email");
                Response.Cookies.Delete("query_email2");
            }
		}

		public void OnPost()
		{
            isPost = true;
            string strQuerySql = "";

            if (ModelState.IsValid)
            {
                EmailData emailData = new();
                int intCrystal = emailData.Crystal;
                Int64 intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), intCrystal);
                string strSqlInbox = "";
                string strSqlOutbox = "";

                Response.Cookies.Delete("query_email2");
                // Builds the criteria as query-string pairs with %26 standing for an encoded
                // ampersand; &dtbInboxSN=-1 is appended before the string is passed to GetTotal.
                strQuerySql = "strType=" + strType + "%26strReadFlag=" + strReadFlag + "%26strBeginDate=" + strBeginDate + "%26strEndDate=" + strEndDate + "%26ToId=" + ToId + "%26strSubject=" + strSubject + "%26strAttachmentName=" + strAttachmentName;
                // The raw criteria are saved before the dates are normalized below, joined with ##
                // in the order OnGet reads them, for 60 minutes.
                MyHttpContext.SetCookie("query_email", strType + "##" + strReadFlag + "##" + strBeginDate + "##" + strEndDate + "##" + ToId + "##" + strSubject + "##" + strAttachmentName, "Expires=" + DateTime.Now.AddMinutes(60).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));

                // Unparsable dates become empty strings, which triggers the day-count filters
                // further down.
                strBeginDate = DateTime.TryParse(strBeginDate, out DateTime dtmBegin) ? dtmBegin.ToString("yyyy-MM-dd") : "";
                strEndDate = DateTime.TryParse(strEndDate, out DateTime dtmEnd) ? dtmEnd.ToString("yyyy-MM-dd") : "";

                // ToId is read as ids that each end with a semicolon. The last character is
                // dropped before splitting, so 3;5; yields 3 and 5 and the filter becomes
                // (FromId='3' OR FromId='5'). A part that fails to parse becomes 0.
                if (!string.IsNullOrEmpty(ToId))
				{
                    string[] strTemp = MyValue.Left(ToId, ToId.Length - 1).Split(";");
                    strSqlInbox += " AND (";
                    for (int i = 0; i < strTemp.Length; i++)
					{
                        int intNext = i + 1;
                        long.TryParse(strTemp[i], out long intFromId);
                        if (intNext == strTemp.Length)
                            strSqlInbox += @"a.""FromId""='" + intFromId + "' ";
                        else
                            strSqlInbox += @"a.""FromId""='" + intFromId + "' OR ";
                    }
                    strSqlInbox += ") ";
                }

                // Inbox range: SendTime from the begin date inclusive up to the end date
                // exclusive.
                strSqlInbox += @" AND a.""SendTime"">='" + strBeginDate + @"' AND a.""SendTime""<'" + strEndDate + @"' ";

                if (!string.IsNullOrEmpty(strSubject))
                {
                    // The subject is matched as a substring of Title with locate; backslashes and
                    // single quotes are doubled before the text goes into the quoted literal.
                    strSqlInbox += @" AND locate('" + MyValue.CStr(strSubject).Replace("\\", "\\\\").Replace("'", "''") + "',a.\"Title\")>0 ";
                }

                if (!string.IsNullOrEmpty(strAttachmentName))
				{
                    strAttachmentName = strAttachmentName.Trim();
                    // The attachment name is trimmed and passed through MyIO.SafeFileName, then
                    // matched as a substring of an Attachment value that must not be empty.
                    strAttachmentName = MyIO.SafeFileName(strAttachmentName);
                    strSqlInbox += @" AND locate('" + strAttachmentName.Replace("\\", "\\\\").Replace("'", "''") + "',a.\"Attachment\")>0  AND a.\"Attachment\"!='' ";
                }

                // Read flag 1 keeps only inbox rows whose ReadFlag is 0, and flag 2 only rows
                // whose ReadFlag is non-zero; either flag also adds Id='-1' to the outbox filter.
                // Any other value applies only the date range to the outbox.
                if (strReadFlag == "1")
				{
                    strSqlInbox += " AND d.\"ReadFlag\"='0' ";
                    strSqlOutbox += " AND a.\"Id\"='-1' ";
                }
                else if (strReadFlag == "2")
				{
                    strSqlInbox += " AND d.\"ReadFlag\"<>'0' ";
                    strSqlOutbox += " AND a.\"Id\"='-1' ";
                }
                else
                    strSqlOutbox += " AND a.\"SendTime\">='" + strBeginDate + "' AND a.\"SendTime\"<'" + strEndDate + "' ";

                // Outbox recipients are matched by LIKE on the ToId text, using the same semicolon
                // parsing as the inbox sender filter.
                if (!string.IsNullOrEmpty(ToId))
				{
                    string[] strToIds = MyValue.Left(ToId, ToId.Length - 1).Split(";");
                    strSqlOutbox += " AND (";
                    for (int i = 0; i < strToIds.Length; i++)
                    {
                        long.TryParse(strToIds[i], out long intToId);
                        if (i == strToIds.Length - 1)
                            strSqlOutbox += "a.\"ToId\" like '%" + intToId + "%' ";
                        else
                            strSqlOutbox += "a.\"ToId\" like '%" + intToId + "%' or ";
                    }
                    strSqlOutbox += ") ";
                }

                if (!string.IsNullOrEmpty(strSubject))
                {
                    strSqlOutbox += " AND locate('" + MyValue.CStr(strSubject).Replace("\\", "\\\\").Replace("'", "''") + "',a.\"Title\")>0 ";
                }

                if (!string.IsNullOrEmpty(strAttachmentName))
				{
                    strAttachmentName = strAttachmentName.Trim();
                    strAttachmentName = MyIO.SafeFileName(strAttachmentName);
                    strSqlOutbox += " AND locate('" + strAttachmentName.Replace("\\", "\\\\").Replace("'", "''") + "',a.\"Attachment\")>0  AND a.\"Attachment\"!='' ";
                }

                // When a date could not be parsed, SendTime is compared as a string with the
                // number of whole days from 0001-01-01 01:01:01 until now.
                int intBuff;
                if (strBeginDate == "")
                {
                    intBuff = (int)(DateTime.Now - DateTime.Parse("0001-01-01 01:01:01")).TotalDays;
                    strSqlInbox += "AND a.\"SendTime\">='" + intBuff.ToString() + "' ";
                    strSqlOutbox += "AND a.\"SendTime\">='" + intBuff.ToString() + "' ";
                }

                if (strEndDate == "")
                {
                    intBuff = (int)(DateTime.Now - DateTime.Parse("0001-01-01 01:01:01")).TotalDays;
                    strSqlInbox += "AND a.\"SendTime\"<='" + intBuff.ToString() + "' ";
                    strSqlOutbox += "AND a.\"SendTime\"<='" +  intBuff.ToString() + "' ";
                }


                // Inbox rows are limited to recipient entries whose DeleteFlag is 0.
                strSqlInbox += "AND d.\"DeleteFlag\"='0' ";
                // Column list for received mail, written without its SELECT keyword. AttachId is
                // the OA_email_door FromId for the current user, and SourceType 0 marks rows from
                // this branch.
                string strSqlBase1 =
                    "a.\"Id\",\r\n" +
                    "c.\"UserName\" as FName,\r\n" +
                    "(select count(*) from OA_email_door where ParentId=a.\"Id\")  As SmallDoorTotal,\r\n" +
                    "(select count(*) from OA_email_attach where ParentId=a.\"Id\")  As SmallAttachTotal,\r\n" +
                    "(select \"FromId\" from OA_email_door where ParentId=a.\"Id\" and ToUserid='" + intUserId + "') As AttachId,\r\n" +
                    "a.\"ToId\",\r\n" +
                    "a.\"Title\",\r\n" +
                    "(Select Truename From OA_Hr_Employee Where UId=a.ToId) as Truename,\r\n" +
                    "'' as ToName,\r\n" +
                    "a.\"Attachment\",\r\n" +
                    "a.\"IsAstrict\",\r\n" +
                    "a.\"SendTime\",\r\n" +
                    "a.\"UpdateTime\",\r\n" +
                    "a.\"Crystal\",\r\n" +
                    "0 As SourceType \r\n" +
                    "from OA_email a \r\n";
                // Joins the recipient rows d so the inbox fragment can filter on ReadFlag,
                // DeleteFlag and ToUserid, and excludes ReceiveType 3. UNION ALL then adds, as
                // SourceType 1, the user's own mail that passes the outbox fragment with ToTypes
                // 3, Status 1, Status2 1 and ForwardUserid 0. The whole result is ordered by Id
                // descending.
                string strSqlBase2 =
                    "Left Join OA_Account_User c ON a.\"Uid\"=c.\"UId\" \r\n" +
                    "Left Join OA_email_attach d ON d.\"ParentId\"=a.\"Id\" \r\n" +
                    "Where 1=1 " + strSqlInbox + "AND d.\"ToUserid\"='" + intUserId + "' \r\n" +
                    "And d.\"ReceiveType\"<>'3' \r\n" +
                    "Union ALL \r\n" +
                    "SELECT \r\n" +
                    "a.\"Id\",\r\n" +
                    "c.\"UserName\" as FName, \r\n" +
                    "(select count(*) from OA_email_door where ParentId=a.\"Id\")  As SmallDoorTotal, \r\n" +
                    "(select count(*) from OA_email_attach where ParentId=a.\"Id\") As SmallAttachTotal, \r\n" +
                    "(select \"FromId\" from OA_email_door where ParentId=a.\"Id\" and ToUserid='" + intUserId + "') As AttachId, \r\n" +
                    "a.\"ToId\", \r\n" +
                    "a.\"Title\", \r\n" +
                    "(Select Truename From OA_Hr_Employee Where UId=a.\"Uid\") as Truename,\r\n" +
                    "(Select  Truename From OA_Hr_Employee Where FIND_IN_SET (UId , a.\"ToId\") > 0) as ToName,\r\n" +
                    "a.\"Attachment\", \r\n" +
                    "a.\"IsAstrict\", \r\n" +
                    "a.\"SendTime\", \r\n" +
                    "a.\"UpdateTime\", \r\n" +
                    "a.\"Crystal\", \r\n" +
                    "1 As SourceType \r\n" +
                    "From OA_email a \r\n" +
                    "Left Join OA_Account_User c ON a.\"Uid\"=c.\"UId\" \r\n" +
                    "Where 1=1 " + strSqlOutbox + "and a.\"ToTypes\"='3' \r\n" +
                    "and a.\"Status\"='1' \r\n" +
                    "and a.\"Uid\"='" + intUserId + "' \r\n" +
                    "And a.\"ForwardUserid\"='0' \r\n" +
                    "and a.\"Status2\"='1' \r\n" +
                    "Order BY \r\n" +
                    "\"Id\" DESC";
                // Supplies the SELECT keyword that strSqlBase1 leaves out.
                string strSqlInbox2 =
                    "Select \r\n" +
                    strSqlBase1 +
                    strSqlBase2;

                // Outbox query with the same column list, where {0} takes the outbox fragment and
                // {1} the user id. ToId separators | are turned into commas for FIND_IN_SET, and
                // GROUP_CONCAT joins all matching recipient names into ToName.
                string strSqlOutbox2 = string.Format(
                    @"SELECT 
                    ""Id"",
                    (Select ""UserName"" From OA_Account_User Where UId =""Uid"") as FName,
                    0 As SmallDoorTotal,
                    0 As SmallAttachTotal,
                    '' As AttachId,
                    ""ToId"",
                    ""Title"",
                    (Select Truename From OA_Hr_Employee Where UId =""ToId"") as Truename,
                    (Select GROUP_CONCAT(Truename) as Truename From OA_Hr_Employee Where FIND_IN_SET (UId , replace(""ToId"",'|',',')) > 0) as ToName,
                    ""Attachment"",
                    ""IsAstrict"",
                    ""SendTime"",
                    ""UpdateTime"",
                    ""Crystal"",
                    1 As SourceType
                    From OA_email a   
                    Where 1=1 {0} AND ""ToTypes"" = '3'
                    and ""Status"" = '1'
                    and ""Uid"" = '{1}'
                    And ""ForwardUserid"" = '0'
                    and ""Status2"" = '1'
                    Order BY 
                    ""Id"" DESC", strSqlOutbox, intUserId);
                
                string strSqlG;
                int intCnt;
                // For read flag 1 or 2 the title reports InboxTotalItems. query_email2 then stores
                // dtbInboxSN, the count, the inbox SQL and the marker 2, separated by #.
                if (strReadFlag == "1" || strReadFlag == "2")
                {
                    strSqlG = strQuerySql + "&dtbInboxSN=-1";
                    InboxTotalItems = emailData.GetTotal(intUserId, strSqlG, strSqlInbox2);

                    if (InboxTotalItems > 0)
                        strNavTitle = "<span class=\"mylist_refine_inbox_success\">" + string.Format(_stringLocalizer["Get.SucMsg1"], InboxTotalItems) + "</span> &nbsp; <span class='comment'>" + string.Format(_stringLocalizer["Get.SucMsg2"], strBeginDate, strEndDate) + "</span>";
                    else
                        strNavTitle = "<span class=\"mylist_refine_inbox_failure\">"+ _stringLocalizer["Get.FailMsg1"] + "</span> &nbsp; <span class='comment'>" + string.Format(_stringLocalizer["Get.FailMsg2"], strBeginDate, strEndDate) + "</span>";

                    intCnt = emailData.GetTotal(intUserId, strSqlG, strSqlOutbox2);
                    Response.Cookies.Delete("query_email2");
                    MyHttpContext.SetCookie("query_email2", "dtbInboxSN#" + InboxTotalItems + "#" + strSqlInbox2 + "#2", "Expires=" + DateTime.Now.AddMinutes(60).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                }
                else
                {
                    // Otherwise the title reports the count of both queries wrapped in one UNION
                    // ALL. Separate inbox and outbox totals are also kept, and query_email2 ends
                    // with the marker 0.
                    strSqlG = strQuerySql + "&dtbInboxSN=-1";
                    string str = "(" + strSqlInbox2 + ") union all (" + strSqlOutbox2 + ")";
                    intCnt =  emailData.GetTotal(intUserId, strSqlG, str);
                    InboxTotalItems = emailData.GetTotal(intUserId, strSqlG, strSqlInbox2);
                    if (intCnt > 0)
                        strNavTitle = "<span class=\"mylist_refine_success\">" + string.Format(_stringLocalizer["Get.ESucMsg1"], intCnt) + "</span> &nbsp; <span class='comment'>" + string.Format(_stringLocalizer["Get.ESucMsg2"], strBeginDate, strEndDate) + "</span>";
                    else
                        strNavTitle = "<span class=\"mylist_refine_failure\">" + _stringLocalizer["Get.EFailMsg1"] + "</span> &nbsp; <span class='comment'>" + string.Format(_stringLocalizer["Get.EFailMsg2"], strBeginDate, strEndDate) + "</span>";

                    OutboxTotalItems = emailData.GetTotal(intUserId, strSqlG, strSqlOutbox2);
                    Response.Cookies.Delete("query_email2");
                    MyHttpContext.SetCookie("query_email2", "dtbInboxSN#" + InboxTotalItems + "#" + strSqlInbox2 + "#0", "Expires=" + DateTime.Now.AddMinutes(60).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                }
                // Both tables are loaded on every valid post whatever the read flag; with flag 1
                // or 2 the Id='-1' outbox filter decides which sent rows remain.
                dtbInbox = EmailService.Query(strSqlInbox2);
                dtbOutbox = EmailService.Query(strSqlOutbox2);
            }
            // A failed model state skips the search but still shows any message passed in the
            // error cookie.
            strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
            if (string.IsNullOrEmpty(strMessage))
                strMessage = "";
        }

		/// <summary>
		/// Lets the view format a size through MyUpload.
		/// </summary>
		public string FormatSize(long size)
		{
			return new MyUpload().FormatSize(size);
		}

		/// <summary>
		/// Uses the same rule as the list page: a length equal to MyUpload's max attachment length
		/// means id, all digits means dir, and anything else means base64url.
		/// </summary>
		public string DisplayAttachment(string attachmentId, string strCss)
		{
			string strOutput = null;
			if (attachmentId.Length == new MyUpload().GetAttachMaxLength())
				strOutput = new MyHtml().DisplayFile(attachmentId, "id", "/", "file", "", strCss);
			else if (MyValue.AllDigit(attachmentId))
				strOutput = new MyHtml().DisplayFile(attachmentId, "dir", "/", "file", "", strCss);
			else
				strOutput = new MyHtml().DisplayFile(attachmentId, "base64url", "/", "file", "", strCss);
			return strOutput;
		}

	}
}
