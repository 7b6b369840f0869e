/*
 * Backs the mailbox list page. After the admin and email signature checks, it resolves the current
 * user's id and uses the type query value to choose between inbox and outbox. It then fills
 * dtbEmail with one page of rows, sets TotalItems and builds the pager HTML. Inbox rows have their
 * Attachment column rewritten into display HTML through DisplayAttachment before the view reads
 * them. TotalPages is derived from TotalItems and PageSize, so both must be set before it is read;
 * OnGet fixes PageSize at 20.
 */
using System.Data;
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.email
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the pager value on GET requests as well as posts; OnGet raises any value
        /// below 1 to 1.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        /// <summary>
        /// Unread count, filled only when the type is inbox.
        /// </summary>
        public long TotalNew = 0;

        /// <summary>
        /// Ceiling division of TotalItems by PageSize: 41 items at 20 per page gives 2 full pages
        /// plus a remainder of 1, so 3. While PageSize is below 1 it returns 0, so the division
        /// never runs with a zero divisor.
        /// </summary>
        public long TotalPages
        {
            get
            {
                if (PageSize < 1)
                    return 0;
                long intPages = TotalItems / PageSize;
                if (TotalItems % PageSize > 0)
                    intPages++;
                return intPages;
            }
        }

        public long TotalItems = 0;
        public int PageSize = 0;

        public string strPager = string.Empty;
        /// <summary>
        /// Starts with the structure MyModelExtend.GetStructure builds for EmailData, so the view
        /// has a table to read when no type matches or OnGet returns early.
        /// </summary>
        public DataTable dtbEmail = MyModelExtend.GetStructure<EmailData>();
        public string strMessage = string.Empty;

        public void OnGet()
        {
            // Without the admin signature the session is cleared and the browser is sent to
            // sign-in, with the current URL encoded as the redirect target.
            if (string.IsNullOrEmpty(MyAuth.GetSignature("admin")))
            {   //没有登陆用户，请重新登陆
                HttpContext.Session.Clear();
                MyHttpContext.Redirect($"/Account/Signin?redirect={HttpUtility.UrlEncode(MyHttpContext.Current.Request.GetEncodedUrl())}");
                return;
            }

            // A signed-in user without the email signature gets the localized error and no list.
            if (string.IsNullOrEmpty(MyAuth.GetSignature("email")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }

            EmailData emailData = new();
            // The UserId signature is used as is when it parses as a number; otherwise it is
            // decrypted with the Crystal value of a fresh EmailData.
            if (!long.TryParse(MyAuth.GetSignature("UserId"), out long intUserId))
                intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), emailData.Crystal);
            string strType = Request.Query["type"];
            PageSize = 20;

           
            // Page numbers start at 1, so a missing, zero or negative pager value shows the first
            // page.
            if (CurrentPage<1) 
                CurrentPage = 1;
            
            // An empty or unknown type leaves dtbEmail and TotalItems at their defaults, so the
            // pager is built for zero items.
            if (!string.IsNullOrEmpty(strType))
            {
                EmailService emailService = new();
                if (strType == "inbox")
                {
                    TotalItems = emailService.GetTotalInbox(intUserId);
                    TotalNew = emailService.GetTotalNewMail(intUserId);
                    DataTable dtb = emailService.GetInbox((int)CurrentPage);

                    foreach (DataRow row in dtb.Rows)
                    {
                        if (row != null)
                        {
                            string strAttachment = MyValue.CStr(row["Attachment"]);
                            int intFromId = MyValue.CInt(row["FromId"]);
                            int intEmailId = MyValue.CInt(row["EmailId"]);

                            // Only rows with a non-empty attachment, a positive FromId and a
                            // positive EmailId get file links; every other row gets an empty
                            // 31px-wide attachment cell.
                            if (!string.IsNullOrEmpty(strAttachment) && intFromId > 0 && intEmailId > 0)
                                strAttachment = DisplayAttachment(strAttachment, "emailrow");
                            else
                                strAttachment = "<div style='width:31px;' class='MyList-column MyList-attachment'></div>";
                            // From here on the Attachment column holds HTML rather than the stored
                            // value.
                            row["Attachment"] = strAttachment;
                        }
                    }


                    dtbEmail = dtb;
                }
                else if (strType == "outbox")
                {
                    TotalItems = emailService.GetTotalOutbox(intUserId);
                    dtbEmail = emailService.GetOutbox((int)CurrentPage);
                }
            }

            strPager = new MyHtml().GetHtmlPager((int)CurrentPage, TotalItems, PageSize, strType);
            // A message passed through the error cookie is URL-decoded for display; a missing
            // cookie ends as an empty string.
            strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
            if (string.IsNullOrEmpty(strMessage))
                strMessage = "";
        }
        public string FormatSize (long size)
        {
            return new MyUpload().FormatSize(size);
        }

        /// <summary>
        /// Chooses how DisplayFile reads the stored value. A value exactly as long as MyUpload's
        /// attachment max length is read as an id, an all-digit value as a directory, and anything
        /// else as base64url.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string strOutput;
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
