/*
 * Backs the compose page. GET checks the admin and email signatures and the user's storage; only
 * when the storage check returns null does it issue a fresh temporary GUID and the attachment size
 * limits. POST builds an EmailData from the bound fields and copies files uploaded under that
 * GUID's temp directory into the user's attachment_email folders. It then lists file names into
 * Attachment and rewrites embedded client-image paths in the content before inserting the mail.
 * When no error cookie is present, it finally redirects to the outbox list.
 */
using System;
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
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound only from the posted form, not from the query string, and stored on the mail
        /// unchanged.
        /// </summary>
        [BindProperty]
        public string? ToId { get; set; }

        [BindProperty]
        public string strSubject { get; set; } = string.Empty;
        [BindProperty]
        public string strEmailContent { get; set; } = string.Empty;
        /// <summary>
        /// Names the temp directory that holds this compose session's uploads; it is issued on GET
        /// and posted back with the form.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } = string.Empty;

        public long intMaxFileSize;
        public string strAttachMaxSize = string.Empty;
        public bool isPost = false;
        public string strMessage = string.Empty;
        public string strStorageError = string.Empty;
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

            // A null result is the only case that issues a GUID and limits; any other value shows
            // the localized storage error instead.
            string strStorage = new MyCheck().Storage(MyAuth.GetSignature("UserId"));
            if (strStorage != null)
                strMessage = "<h2>"+ _stringLocalizer["Get2.Error2"] +"</h2>";
            else
            {
                strAttachMaxSize = SystemConfig.AttachMaxSize.ToString();
                strTempGuid = Guid.NewGuid().ToString("N");
                // The total allowed upload size is the per-file maximum times the file count, so 5
                // files of 10 units each allow 50.
                intMaxFileSize = SystemConfig.AttachMaxCount * SystemConfig.AttachMaxSize;
            }

            isPost = false;

            if (strStorage == null)
            {
                // Runs only when the storage check returned null.
                new MyType().EmailForward(2);
            }
        }

        public void OnPost()
        {
            isPost = true;
            // When model validation fails nothing is saved, but the fields are still cleared and
            // the error cookie still decides the redirect below.
            if (ModelState.IsValid)
            {
                EmailData objEmail = new();
                int intCrystal = objEmail.Crystal;
                long intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), intCrystal);

                objEmail.Uid = intUserId;
                objEmail.ToId = ToId;
                objEmail.ToTypes = 1;
                objEmail.FromId = 0;
                // Subject and content are cut to 1000 and 50000 characters before they are stored
                // on the mail.
                objEmail.Title = MyValue.Left(strSubject, 1000);
                objEmail.Content = MyValue.Left(strEmailContent,50000);
   
                objEmail.Attachment = "";
                objEmail.IsAstrict = 0;
                objEmail.Status = 1;
                objEmail.CreateTime = DateTime.Now;
                objEmail.UpdateTime = DateTime.Now;
                objEmail.Crystal = intCrystal;

                // Without a temp GUID no files are copied and Attachment stays empty.
                if (MyValue.CStr(strTempGuid) != "")
                {
                    string strTempPath = OfficeStorage.GetTempPath(strTempGuid);
                    // Client images in the temp clientimg subfolder are copied first, into a
                    // per-user clientimg folder under attachment_email.
                    if (Directory.Exists(strTempPath + "/clientimg") && Directory.GetFiles(strTempPath + "/clientimg")?.Length != 0)
                    {
                        string strClientimgTarget = SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/clientimg";
                        Check.Directory(strClientimgTarget);
                        MyIO.CopyDir(strTempPath + "/clientimg", SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/clientimg");
                    }

                    // Files in the temp directory go to the user's file folder; Check.Directory is
                    // called on the target before the copy.
                    if (Directory.Exists(strTempPath) && Directory.GetFiles(strTempPath)?.Length != 0)
                    {
                        string strFileTarget = SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/file";
                        Check.Directory(strFileTarget);
                        MyIO.CopyDir(strTempPath, SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/file");
                        objEmail.Attachment = objEmail.Attachment != "" ? objEmail.Attachment + "," : objEmail.Attachment;

                        // The target folder is listed after the copy and the names are joined with
                        // commas but no trailing comma, so a.png and b.pdf give a.png,b.pdf.
                        string[] strFiles = Directory.GetFiles(strFileTarget, "*.*");
                        for (int i = 0; i < strFiles.Length; i++)
                        {
                            // Each name is the text after the last forward slash of the full path.
                            objEmail.Attachment += strFiles[i].ToString()[(strFiles[i].ToString().LastIndexOf('/') + 1)..];
                            if (i < strFiles.Length - 1)
                                objEmail.Attachment = objEmail.Attachment != "" ? objEmail.Attachment + "," : objEmail.Attachment;
                        }
                    }
                }

                strEmailContent = MyValue.CStr(strEmailContent);
                if (!string.IsNullOrEmpty(strEmailContent))
                {
                    // Matches paths of the form attachment_email\<digits>\clientimg in the
                    // content, with group 1 capturing the digits.
                    Regex regexClientImg = new(@"attachment_email\\(\d+)\\clientimg\b");
                    if (regexClientImg != null)
                    {
                        Match matClientImg = regexClientImg.Match(strEmailContent);
                        while (matClientImg.Success)
                        {
                            string strClientImgSource = matClientImg.Groups[1].Value;

                            // For each match, the absolute path up to the numbered folder is
                            // replaced in the content by ../../uploads/attachment_email/ plus the
                            // current user id. The folder is then moved, with forward slashes,
                            // under the user's own attachment_email folder, so
                            // AttachmentPath\attachment_email\7 ends up under the current user's
                            // id.
                            strEmailContent = strEmailContent.Replace(SystemConfig.AttachmentPath + "\\attachment_email\\" + strClientImgSource, "../../uploads/attachment_email/" + intUserId);
                            string strSource = (SystemConfig.AttachmentPath + "\\attachment_email\\" + strClientImgSource).Replace("\\", "/");
                            string strTarget = (SystemConfig.AttachmentPath + "/attachment_email/" + intUserId).Replace("\\", "/");
       
                            MyIO.MoveDir(strSource, strTarget);
                            matClientImg =  matClientImg.NextMatch();
                        }
                    }
                    // Non-empty content replaces the value set earlier with the rewritten text.
                    objEmail.Content = strEmailContent;
                }

                EmailService emailService = new();
                int intCnt = emailService.Insert(objEmail);
            }

            // The bound ToId, subject and GUID are cleared so they do not carry over if the page
            // is shown again.
            ToId = "";
            strSubject = "";

            strTempGuid = "";
            strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
            // When no message came through the error cookie, the cookie is expired with a past
            // date and the user is redirected to the outbox list; otherwise the message is shown
            // on this page.
            if (string.IsNullOrEmpty(strMessage))
            {
                MyHttpContext.SetCookie("error", "", "Expires=" + DateTime.Now.AddMinutes(-1).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                strMessage = _stringLocalizer["Post.F1"];
                MyHttpContext.Redirect("/office/email/index?type=outbox");
            }
        }
    }
}
