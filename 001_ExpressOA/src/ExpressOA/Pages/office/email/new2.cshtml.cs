/*
 * Runs the compose page for replying to or forwarding an existing email, and sends the new
 * message. OnGet checks the admin and email signatures and sets the upload limits and a fresh temp
 * GUID. When id names an email the user is party to, OnGet also builds an HTML quote of it into
 * strEmailContentTemplate. OnPost loads that email by id and moves files uploaded under the temp
 * GUID into the user's attachment folders. It then rewrites image paths, appends the quote to the
 * typed body and inserts a new EmailData. OnPostDeleteFile removes uploaded attachments only
 * inside the email attachment root, and only for emails the user is party to.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.email
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class new2Model : PageModel
    {
        private readonly IStringLocalizer<new2Model> _stringLocalizer;
        public new2Model(IStringLocalizer<new2Model> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }

        [BindProperty(Name = "action", SupportsGet = true)]
        public string strAction { get; set; } = string.Empty;

        [BindProperty]
        public string? ToId { get; set; }
        [BindProperty]
        public string ToName { get; set; } = string.Empty;
        [BindProperty]
        public string strSubject { get; set; } = string.Empty;
        [BindProperty]
        public string strEmailContent { get; set; } = string.Empty;
        [BindProperty]
        public string strEmailContentTemplate { get; set; } = string.Empty;
        [BindProperty]
        public string strTempGuid { get; set; } = string.Empty;
        public string strAttach = string.Empty;
        public long intMaxFileSize;
        public string strAttachMaxSize = string.Empty;
        public bool isPost=false;
        public string strTitle = string.Empty;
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
            // This local shadows the bound strAction property; the empty check below uses only the
            // raw query-string value.
            string strAction = Request.Query["action"].ToString();
            if (string.IsNullOrEmpty(MyAuth.GetSignature("email")))
            {
                strMessage = _stringLocalizer["Get.Error1"];
                return;
            }

            if (string.IsNullOrEmpty(strAction))
                strMessage =  _stringLocalizer["Get.Error2"];
            // A non-null result from the storage check only sets strStorageError; the page still
            // loads normally.
            if (new MyCheck().Storage(MyAuth.GetSignature("UserId")) != null)
                strStorageError =  _stringLocalizer["Get.Error3"];

            strAttachMaxSize = SystemConfig.AttachMaxSize.ToString();
            // A new GUID is made on each render and posted back with the form, so OnPost can find
            // this session's temp upload folder through OfficeStorage.GetTempPath.
            strTempGuid = Guid.NewGuid().ToString("N");
            // The total limit is the product of AttachMaxCount and AttachMaxSize; for example, 10
            // and 5 give 50.
            intMaxFileSize = SystemConfig.AttachMaxCount * SystemConfig.AttachMaxSize;

            isPost = false;
            EmailData emailData = new();
            if (intEmailId > 0)
            {
                emailData.Get(intEmailId);
                // The quote is built only when the email exists and IsParty accepts the user id
                // decrypted with this email's Crystal.
                if (emailData.Id > 0 && new EmailService().IsParty(emailData.Id, MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), emailData.Crystal)))
                {
                    string strContent = "";
					emailData.Attachment = "../../uploads/attachment_email/" + emailData.Id;
					emailData.Attachment = emailData.Attachment.Replace("/", @"\");

					string strEmailContent = emailData.Content;

                    // Matches inline image references up to the closing quote, with group 1
                    // holding the file name. The dots in the pattern are unescaped, so they match
                    // any character.
                    Regex regClientImg = new(@"../../uploads/attachment_email/\d+\\clientimg\\(.*?)""");
                    Match matClientImg = regClientImg.Match(strEmailContent);

                    while (matClientImg.Success)
                    {
                        // string.Replace changes every occurrence of the matched text, not only
                        // the one at the match position. The closing quote is added back after the
                        // new /uploads/email/ path.
                        strEmailContent = strEmailContent.Replace(matClientImg.Groups[0].Value, "/uploads/email/" + matClientImg.Groups[1].Value + @"""");
                        matClientImg=matClientImg.NextMatch();
					}
                    string strFromName = MyEncrypt.FormatEmail(emailData.FromId, emailData.ToName);
					// The loop builds the quote in a fixed order: separator heading, sender,
					// receivers, send time, subject, content label, opening indented div, original
					// body, closing div, attachment label, attachment path.
					for (int i = 0; i < 11; i++)
                    {
                        if (i == 0)
                            strContent = "<p>------------------ 原始邮件 ------------------</p>";

                        if (i == 1) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleSend"] + "" + strFromName + "</p>";
 
                        if (i == 2) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleTo"] + "" + emailData.Receiver + "</p>";
       
                        if (i == 3) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleSendTime"] + "" + MyDateTime.ReadableTime(emailData.SendTime.ToString("yyyy-MM-dd(ddd) HH:mm:ss")) + "</p>";

                        if (i == 4) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleSubject"] + "" + emailData.Title + "</p>";

                        if (i == 5) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleContent"] + "</p>";

                        if (i == 6) 
                            strContent += "<div style ='border-left: solid thin #ccc; margin-left: 20px; padding-left: 10px; '>";

                        if (i == 7) 
                            strContent += strEmailContent;

                        if (i == 8) 
                            strContent += "</div>";
                        if (i == 9) 
                            strContent += "<p>" + _stringLocalizer["Get.TitleAttach"] + "</p>";

                        if (i == 10) 
                            strContent += emailData.Attachment;

						// Attachment was set to a non-empty folder path above, so at the last step
						// strAttach always takes it and the DisplayFile listing is appended.
						if (i == 10 && !string.IsNullOrEmpty(emailData.Attachment))
						{
                            strAttach=emailData.Attachment;

							strContent += new MyHtml().DisplayFile(strAttach, "dir", "/", "file");
						}
					}
                    strEmailContentTemplate = strContent;
                }
			}
		}

        /// <summary>
        /// Sends the composed message as a new EmailData owned by the user id decrypted with the
        /// original email's Crystal.
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            // Any exception in the body is caught and discarded; the page then renders with
            // whatever fields were set before the failure.
            try{
                if (ModelState.IsValid)
                {
                    EmailData emailData = new();
                    EmailService emailServise = new();
                    // A new EmailData is checked first, and when its Id is below 1 the email named
                    // by id is loaded. If that still gives no positive Id, nothing is inserted and
                    // only the field clearing below runs.
                    if (emailData.Id < 1)
                        emailData.Get(intEmailId);
                    if (emailData.Id > 0)
                    {
                        int intCrystal = emailData.Crystal;
                        // The original email's Crystal decrypts the user id and is also copied
                        // onto the new email.
                        Int64 intUserId = MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), intCrystal);

                        EmailData objEmail = new();
                        objEmail.Uid = intUserId;
                        objEmail.ToId = ToId;
                        objEmail.ToTypes = 1;
                        objEmail.FromId = 0;
                        // MyValue.Left cuts the subject to 200 characters and the body to 50000.
                        objEmail.Title = MyValue.Left(strSubject, 200);
                        objEmail.Content = MyValue.Left(strEmailContent, 50000);
                        objEmail.Attachment = "";
                        objEmail.IsAstrict = 0;
                        objEmail.Status = 1;
                        objEmail.CreateTime = DateTime.Now;
                        objEmail.UpdateTime = DateTime.Now;
                        objEmail.Crystal = intCrystal;

                        if (MyValue.CStr(strTempGuid) != "")
                        {
                            string strTempPath = OfficeStorage.GetTempPath(strTempGuid);
                            // Inline images uploaded while composing sit in a clientimg subfolder
                            // of the temp folder. They are copied into the user's clientimg
                            // folder, and that subfolder is removed before the rest is copied as
                            // attachments.
                            if (Directory.Exists(strTempPath + "/clientimg") && Directory.GetFiles(strTempPath + "/clientimg")?.Length != 0)
                            {
                                Check.Directory(SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/clientimg");

                                MyIO.CopyDir(strTempPath + "/clientimg", SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/clientimg");
                                Directory.Delete(strTempPath + "/clientimg", true);
                            }

                            // The remaining temp files are copied into the user's file folder, and
                            // the whole temp folder is then deleted.
                            if (Directory.Exists(strTempPath) && Directory.GetFiles(strTempPath)?.Length != 0)
                            {
                                Check.Directory(SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/file");

                                MyIO.CopyDir(strTempPath, SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/file");
                                Directory.Delete(strTempPath, true);
                                // Attachment was set to "" above, so it is still empty at this
                                // point.
                                objEmail.Attachment = objEmail.Attachment != "" ? objEmail.Attachment+"," : objEmail.Attachment;

                                // Lists every file now in the user's file folder, not only those
                                // copied from this temp folder, and joins their names with commas;
                                // for example, a.pdf and b.png give "a.pdf,b.png".
                                string[] strFiles = Directory.GetFiles(SystemConfig.AttachmentPath + "/attachment_email/" + intUserId + "/file", "*.*");
                                for (int i = 0; i < strFiles.Length; i++)
                                {
                                    // Keeps the part of each path after its last '/'.
                                    objEmail.Attachment += strFiles[i].ToString()[(strFiles[i].ToString().LastIndexOf('/') + 1)..];
                                    // A comma goes only between names, never after the last one.
                                    if (i < strFiles.Length - 1)
                                        objEmail.Attachment = objEmail.Attachment != "" ? objEmail.Attachment+"," : objEmail.Attachment;
                                }
                            }
                        }

                        strEmailContent = MyValue.CStr(strEmailContent);
                        strEmailContentTemplate = MyValue.CStr(strEmailContentTemplate);

                        if (strEmailContent != "")
                        {
                            // Links into the original email's folder are repointed to the relative
                            // folder of the current user id. Both backslash and forward-slash
                            // forms after AttachmentPath are handled.
                            strEmailContent = strEmailContent.Replace(SystemConfig.AttachmentPath + @"\attachment_email\" + emailData.Id, "../../uploads/attachment_email/" + intUserId);
                            strEmailContent = strEmailContent.Replace(SystemConfig.AttachmentPath + "/attachment_email/" + emailData.Id, "../../uploads/attachment_email/" + intUserId);

                            // Group 1 captures the email folder before a clientimg segment; for
                            // example, attachment_email/42/clientimg gives attachment_email/42.
                            Regex regClientImg = new(@"(attachment_email[\\\/]\d+)[\\\/]clientimg\b");
                            Match matSource1 = regClientImg.Match(strEmailContent);
                            if (matSource1.Success)
                            {
                                string strClientimgSource = matSource1.Groups[1].Value;

                                // Only the first match is handled. Its absolute backslash form
                                // becomes a relative uploads path, and MyIO.MoveDir moves that
                                // folder (written with '/') to the user's attachment folder.
                                strEmailContent = strEmailContent.Replace(SystemConfig.AttachmentPath + @"\" + strClientimgSource, "../../uploads/" + strClientimgSource);

                                string strSource = (SystemConfig.AttachmentPath + @"\" + strClientimgSource).Replace(@"\", "/");
                                string strTarget = (SystemConfig.AttachmentPath + @"/attachment_email/" + intUserId);
                                MyIO.MoveDir(strSource, strTarget);
                            }

                            // Turns the /uploads/email/ image links that OnGet put into the quote
                            // back into links under the original email's clientimg folder.
                            strEmailContentTemplate = strEmailContentTemplate.Replace(@"""/uploads/email/", @"""../../uploads/attachment_email/" + emailData.Id + "/clientimg/");
                            // When both parts are non-empty the body is followed by the quote;
                            // otherwise only the template is kept. For example, "Hi" and
                            // "<p>q</p>" give "Hi<p>q</p>".
                            strEmailContent = strEmailContent != "" && strEmailContentTemplate != "" ? strEmailContent + strEmailContentTemplate : strEmailContentTemplate;
                            objEmail.Content = strEmailContent;
                        }

                        int intCnt = emailServise.Insert(objEmail);
                    }
                }
                ToId = "";
                ToName = "";
                strSubject = "";
                strTempGuid = "";
                // A non-empty "error" cookie becomes the message. Only when it is empty is the
                // cookie expired, a success text set and the user sent to the outbox list.
                strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
                if (string.IsNullOrEmpty(strMessage))
                {
                    // The cookie is expired by writing it with an Expires one minute in the past,
                    // formatted as RFC 1123 ("R") in the en-US culture.
                    MyHttpContext.SetCookie("error", "", "Expires=" + DateTime.Now.AddMinutes(-1).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                    strMessage = "Send successfully.";
                    MyHttpContext.Redirect("/office/email/index?type=outbox");
                }
            } catch (Exception) {
            }
        }

		/// <summary>
		/// Returns JSON in every branch. attach names an attachment folder, and data, when given,
		/// names an entry inside it. Every path deleted here first passes both IsInsideFolder and
		/// IsPartyFolder against the relative root, which Path.GetFullPath resolves against the
		/// process working directory.
		/// </summary>
		public ActionResult OnPostDeleteFile()
		{
			strAttach = Request.Query["attach"].ToString();
			string strAttachRoot = "../../uploads/attachment_email/";
			if (string.IsNullOrEmpty(strAttach)) 
				return new JsonResult("");
			else
			{
				if (Directory.Exists(strAttach) && IsInsideFolder(strAttach, strAttachRoot) && IsPartyFolder(strAttach, strAttachRoot))
				{
					string strData = Request.Query["data"].ToString();
					if (!string.IsNullOrEmpty(strData))
					{
						if (IsInsideFolder(strAttach + "/" + strData, strAttachRoot) && IsPartyFolder(strAttach + "/" + strData, strAttachRoot) && System.IO.File.Exists(strAttach + "/" + strData))
							System.IO.File.Delete(strAttach + "/" + strData);
						else
						{
							// When data is not an existing file, its base name (after
							// SafeFileName) anchors a regex over strEmailContent. The text before
							// it is taken as a folder to delete, falling back to attach when there
							// is no match.
							Regex regT = new("(.*?)" + MyIO.SafeFileName(Path.GetFileNameWithoutExtension(strData)));
							Match matT = regT.Match(strEmailContent);
							string strDir = matT.Success ? matT.Groups[1].Value : strAttach;
							if (Directory.Exists(strDir) && IsInsideFolder(strDir, strAttachRoot) && IsPartyFolder(strDir, strAttachRoot))
								Directory.Delete(strDir, true);
						}

						// The reply carries the bound strEmailContent; only an empty attach gives
						// an empty string.
						return new JsonResult(strEmailContent);
					}
					else
					{
						if (Directory.Exists(strAttach))
							Directory.Delete(strAttach, true);

						return new JsonResult(strEmailContent);
					}
				}
				else
					return new JsonResult(strEmailContent);
			}
		}

		/// <summary>
		/// Compares absolute paths by case-insensitive prefix. Adding the separator to the base
		/// keeps a sibling folder such as attachment_email2 from matching. Because the tested path
		/// is trimmed, the root itself does not count as inside.
		/// </summary>
		private static bool IsInsideFolder(string strPath, string strBase)
		{
			string strFullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(strBase)) + Path.DirectorySeparatorChar;
			string strFullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(strPath));
			return strFullPath.StartsWith(strFullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// 目录在当前用户为发件人或收件人的邮件的附件目录中（根目录下第一级为邮件编号）
		/// </summary>
		private static bool IsPartyFolder(string strPath, string strBase)
		{
			// The first segment of the path relative to the root is read as the email id; for
			// example, root/42/a.pdf gives "42". A non-numeric segment, or ".." for a path outside
			// the root, fails TryParse and returns false.
			string strEmailId = Path.GetRelativePath(Path.GetFullPath(strBase), Path.GetFullPath(strPath)).Split('/', '\\')[0];
			return long.TryParse(strEmailId, out long intEmailId) && new EmailService().IsParty(intEmailId, MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), new EmailData().Crystal));
		}
	}
}
