/*
 * Handles a POST that deletes one email from the signed-in user's inbox or outbox. It first needs
 * the admin signature; without it the session is cleared and the user is sent to sign-in with the
 * current URL as the return target. It then needs the email signature; without it a localized
 * error is set and nothing is deleted. Next it finds who owns the record: the sender Uid for
 * "outbox", the recipient ToUserid for any other box type. The delete runs only when that owner
 * equals the decrypted user id, and the page then goes back to the matching box list.
 */
using System.Web;
using Microsoft.Extensions.Logging;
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
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }
        [BindProperty(Name = "box_type", SupportsGet = true)]
        public string strBoxType { get; set; } = string.Empty;
        public string strMessage = string.Empty;
        public void OnPost()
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

            EmailData emailData = new();
            // The UserId signature is held encrypted; it is decrypted with the Crystal of a fresh
            // EmailData to get the number compared with the owner below.
            long intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), emailData.Crystal);
            // Stays 0 when the lookup finds no record with a positive Id.
            long intOwner = 0;
            string strUserId = MyAuth.GetSignature("UserId");

            // Any box_type other than "outbox", including an empty one, is looked up as a received
            // email.
            if (strBoxType == "outbox")
            {
                emailData.Get(intEmailId);
                if (emailData.Id > 0)
                    intOwner = emailData.Uid;
            }
            else
            {
                EmailReceiveData emailReceiveData = new();
                emailReceiveData.Get(intEmailId);
                if (emailReceiveData.Id > 0)
                    intOwner = emailReceiveData.ToUserid;
            }

            if (intEmailId != null && intOwner == intUserId)
            {
                EmailService emailService = new();
                int intCnt = emailService.DeleteUserEmail(strBoxType, intEmailId);
                // Gets the raw UserId signature, not the decrypted number used for the ownership
                // check.
                emailService.DeleteIllegalEmail(strUserId);
            }

            // Any "error" cookie is URL-decoded into strMessage before the redirect.
            strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
            if (string.IsNullOrEmpty(strMessage))
                strMessage = "";

            if (strBoxType == "outbox")
                MyHttpContext.PermRedirect("/office/email/index?type=outbox");
            else                
                MyHttpContext.PermRedirect("/office/email/index?type=inbox");
        }
    }
}
