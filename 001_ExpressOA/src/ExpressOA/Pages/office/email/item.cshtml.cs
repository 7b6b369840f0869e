/*
 * Backs the single-mail view. After the same admin and email signature checks as the list page, it
 * loads the mail named by the bound id. It fills the display fields only when the mail's Uid
 * equals the decrypted current user id. Old relative upload paths are rewritten in the content and
 * attachment, the attachment is turned into file-link HTML, and the mail's receive record decides
 * whether forwarding is offered.
 */
using System;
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
    [Authorize]
    public class itemModel : PageModel
    {
        private readonly IStringLocalizer<itemModel> _stringLocalizer;

        public itemModel(IStringLocalizer<itemModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the id value, also on GET requests.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }

        public string strBeforeNext = string.Empty;
        public string strReadFlag = string.Empty;
        public string strTitle = string.Empty;
        public string strSubject = string.Empty;
        public string strToName = string.Empty;
        public string strSendTime = string.Empty;
        public string strEmailContent = string.Empty;
        public string strAttachment = string.Empty;

        /// <summary>
        /// Stays false unless a receive record with a positive Id is found for this mail.
        /// </summary>
        public bool isAllowForward = false;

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
                // The error is placed in strTitle, and every other display field stays empty.
                strTitle = _stringLocalizer["Get2.Error1"];
                return;
            }

            EmailData emailData = new();
            int intCrystal = emailData.Crystal;
            // Unlike the list page, the UserId signature is always decrypted here, with no
            // plain-number fallback.
            long intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), intCrystal);

            if (intEmailId != null )
            {
                emailData.Get(intEmailId);
                // A mail whose Uid is not the current user's id leaves every display field empty.
                if (emailData.Uid == intUserId)
                {
                    strTitle = emailData.Title;
                    strToName = SystemUser.GetTruename(emailData.ToId);
                    // The send time is formatted as date, weekday and time before
                    // MyDateTime.ReadableTime turns it into display text.
                    strSendTime = MyDateTime.ReadableTime(emailData.SendTime.ToString("yyyy-MM-dd(ddd) HH:mm:ss"));
                    strEmailContent = emailData.Content;
                    // Inline links under the ../../uploads/attachment_email/ prefix are pointed at
                    // /uploads/email/ instead.
                    strEmailContent = strEmailContent.Replace("../../uploads/attachment_email/", "/uploads/email/");

                    strAttachment = emailData.Attachment;
                    // The old prefix is stripped from the attachment value. The same id, all-digit
                    // and base64url choice as the list page's DisplayAttachment then follows,
                    // without a CSS class.
                    strAttachment = strAttachment.Replace("../../uploads/attachment_email/","");

                    if (strAttachment != "")
                    {
                        strAttachment = strAttachment.Replace("../../uploads/attachment_email/", "");
                        if (strAttachment.Length == new MyUpload().GetAttachMaxLength())
                            strAttachment = new MyHtml().DisplayFile(strAttachment, "id", "/", "file");
                        else if (MyValue.AllDigit(strAttachment))
                            strAttachment = new MyHtml().DisplayFile(strAttachment, "dir", "/", "file");
                        else
                            strAttachment = new MyHtml().DisplayFile(strAttachment, "base64url", "/", "file");
                    }
                    else
                        strAttachment = "";

                    EmailReceiveData objEmailReceive = new();
                    objEmailReceive.GetByEmailId(intEmailId);
                    // When the first lookup leaves Id below 1, the same lookup runs once more.
                    // Only a positive Id lets the IsAllowForward value, read as a 0 or 1 flag, set
                    // isAllowForward.
                    if (objEmailReceive.Id < 1)
                        objEmailReceive.GetByEmailId(intEmailId); // 再次
                    if (objEmailReceive.Id > 0)
                        isAllowForward = MyBoolean.ConvertZeroOrOne(objEmailReceive.IsAllowForward.ToString());
                }

            }
        }
    }
}
