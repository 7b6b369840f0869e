/*
 * Lets the author of a meeting minutes entry edit it. The record is not named in the URL: each
 * handler decrypts its id from the intRecordId cookie using 2 to the power 40 and a fresh
 * MeetingMinutesData Crystal. Edits go through only when the record's Participant equals the
 * UserId signature, inside an existing meeting whose State is false, under the meeting edit_record
 * signature. OnGet maps stored per-record attachment paths to shared display paths for the editor.
 * OnPost saves the submitted content, moves temp uploads into the record's clientimg and file
 * folders and refreshes the cookie. OnGetDeleteFile deletes only inside the file folder of the
 * record OwnRecordId returns.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using System.Web;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class record_editModel : PageModel
    {
        private readonly IStringLocalizer<record_editModel> _stringLocalizer;
        public record_editModel(IStringLocalizer<record_editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }

        public string strMeetingTitle = string.Empty;
        public string strDeptName = string.Empty;
        public string strUserName = string.Empty;
        public string strCreateTime = string.Empty;

        [BindProperty]
        public string strRecordContent { get; set; } = string.Empty;

        [BindProperty]
        public string strTempGuid { get; set; } = string.Empty;

        public string strAttach = string.Empty;
        public long intMaxFileSize;
        public string strAttachMaxSize = string.Empty;
        public string strStorageError = string.Empty;
        public bool isPosted = false;
        public string strMessage = string.Empty;

		public void OnGet()
		{
            if (string.IsNullOrEmpty(MyAuth.GetSignature("admin")))
            {   //没有登陆用户，请重新登陆
                HttpContext.Session.Clear();
                MyHttpContext.Redirect($"/Account/Signin?redirect={HttpUtility.UrlEncode(MyHttpContext.Current.Request.GetEncodedUrl())}");
                return;
            }

            if (string.IsNullOrEmpty(MyAuth.GetSignature("meeting", "edit_record")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }

            isPosted = false;

            string strUserId = MyAuth.GetSignature("UserId");

            if (intMeetingId != null && intMeetingId > 0)
			{
                MeetingData meetingData = new MeetingService().Get(intMeetingId);
                if (meetingData.Id > 0)
                {
                    if (!meetingData.State)
                    {
                        strDeptName = meetingData.Dname.ToString();
                        strMeetingTitle = meetingData.Title.ToString();

                        if (strMeetingTitle.Length > 60)
                            strMeetingTitle = strMeetingTitle[..60] + "...";

                        MeetingMinutesData objRecord = new MeetingMinutesData();
                        int intCrystal = objRecord.Crystal;
                        long intDigits = (long)MyMath.Pow(2, 40);
                        IVariable objVariable = new MyVariableClientCore();
                        long intRecordId = MyCookie.DecryptNumber(objVariable.GetCookie("intRecordId"), intDigits, intCrystal);
                        // strAttach points at the record's virtual file folder; for example, id 7
                        // gives VirtualUploads + "/attachment_repair/file/7/".
                        strAttach = Systemconstant.VirtualUploads + "/attachment_repair/file/" + intRecordId + "/";

						objRecord.Get(intRecordId);

                        // The edit fields are filled only when the record belongs to the user and
                        // has a positive Id.
                        if (objRecord.Participant == Convert.ToInt64(strUserId))
                        {
                            if (objRecord.Id > 0)
                            {
                                strDeptName = meetingData.Dname.ToString();
                                strMeetingTitle = meetingData.Title.ToString();
                                strUserName = SystemUser.GetTruename(objRecord.Participant);
                                strCreateTime = objRecord.CreateTime.ToString("yyyy-MM-dd HH:mm");
                                strRecordContent = objRecord.Content;
                                // Paths into this record's attachment_repair folders are shown as
                                // the shared attachment_meeting paths, as on the record list page.
                                strRecordContent = strRecordContent.Replace(Systemconstant.VirtualUploads + "/attachment_repair/clientimg/" + objRecord.Id, Systemconstant.VirtualUploads2 + "/attachment_meeting/clientimg");
                                strRecordContent = strRecordContent.Replace(Systemconstant.VirtualUploads + "/attachment_repair/file/" + objRecord.Id, Systemconstant.VirtualUploads2 + "/attachment_meeting/file");
                            }
                        }
		
						// Upload limits are set whenever the meeting is found and open, whether or
						// not the record was filled.
						strAttachMaxSize = SystemConfig.AttachMaxSize.ToString();
						intMaxFileSize = SystemConfig.AttachMaxCount * SystemConfig.AttachMaxSize;
					}
                }
            }
        }

        public void OnPost()
        {
            isPosted = true;

            if (string.IsNullOrEmpty(MyAuth.GetSignature("meeting", "edit_record")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }

            if (ModelState.IsValid)
            {
                if (intMeetingId != null && intMeetingId > 0)
                {
                    MeetingData meetingData = new MeetingService().Get(intMeetingId);
                    string strUserId = MyAuth.GetSignature("UserId");

                    if (meetingData.Id > 0)
                    {
                        if (!meetingData.State)
                        {
                            MeetingMinutesData objRecord = new MeetingMinutesData();
                            int intCrystal = objRecord.Crystal;
                            long intDigits = (long)MyMath.Pow(2, 40);
                            IVariable objVariable = new MyVariableClientCore();

                            long intRecordId = MyCookie.DecryptNumber(objVariable.GetCookie("intRecordId"), intDigits, intCrystal);
                            objRecord.Get(intRecordId);

                            if (objRecord.Participant == Convert.ToInt64(strUserId))
                            {
                                if (objRecord.Id > 0)
                                {
                                    objRecord.Content = strRecordContent;
                                    MyVariableConfigService myVariable = new MyVariableConfigService();

                                    // Temp uploads are moved the same way as when a record is
                                    // first added, but into the folders of the existing record Id.
                                    if (OfficeStorage.ValidateTempId(strTempGuid))
                                    {
                                        string strTempPath = SystemConfig.TempPath.Replace("{guid}", strTempGuid);

                                        string clientimgSource = Path.Combine(strTempPath, "clientimg");
                                        string clientimgTarget = SystemConfig.AttachmentPath + "/attachment_repair/clientimg/" + objRecord.Id;

                                        string fileSource = Path.Combine(strTempPath, "file");
                                        string fileTarget = SystemConfig.AttachmentPath + "/attachment_repair/file/" + objRecord.Id;

                                        if (Directory.Exists(clientimgSource) && Directory.GetFiles(clientimgSource)?.Length != 0)
                                        {
                                            Check.Directory(clientimgTarget);
                                            MyIO.CopyDir(clientimgSource, clientimgTarget);
                                            Directory.Delete(clientimgSource, true);
                                        }

                                        if (Directory.Exists(fileSource) && Directory.GetFiles(fileSource)?.Length != 0)
                                        {
                                            Check.Directory(fileTarget);
                                            MyIO.CopyDir(fileSource, fileTarget);
                                            // The whole temp folder is removed only when files
                                            // were copied; with inline images alone, only
                                            // clientimg is removed.
                                            Directory.Delete(strTempPath, true);
                                        }
                                    }

                                    // On success the same id is encrypted again into intRecordId
                                    // with a lifetime argument of 15 * 60, keeping it available
                                    // for further edits.
                                    int intCnt = objRecord.Update();
                                    if (intCnt > 0)
                                        myVariable.SetCookie("intRecordId", MyCookie.EncryptNumber(intRecordId, intDigits, intCrystal), 15 * 60);
                                }
                            }
                        }
                    }
                }
            }

            // Display fields are cleared, and any "error" cookie is moved into strMessage and
            // expired.
            strMeetingTitle = string.Empty;
            strDeptName = string.Empty;
            strUserName = string.Empty;
            strCreateTime = string.Empty;
            strAttach = string.Empty;

            strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
            MyHttpContext.SetCookie("error", "", "Expires=" + DateTime.Now.AddMinutes(-1).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
        }

        /// <summary>
        /// Deletes a file or folder named by the query and answers each branch with a "json"
        /// redirect. When the model state is invalid it returns Page() instead.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            if (ModelState.IsValid)
            {
                strAttach = Request.Query["attach"].ToString();
                // The root is built from OwnRecordId, so a missing or foreign cookie record gives
                // a folder ending in /file/-1/.
                string strAttachRoot = Systemconstant.VirtualUploads + "/attachment_repair/file/" + OwnRecordId() + "/";
                if (string.IsNullOrEmpty(strAttach))
                {
                    MyHttpContext.Redirect("/office/meeting/record_edit", "json");
                }
                else if (Directory.Exists(strAttach) && IsInsideFolder(strAttach, strAttachRoot))
                {
                    // data is appended with no separator added; for example, attach .../file/7/
                    // and data a.pdf give .../file/7/a.pdf.
                    strAttach = strAttach.Replace(@"\", "/");
                    string strData = Request.Query["data"].ToString();
                    if (!string.IsNullOrEmpty(strData))
                    {
                        // When data is not an existing file inside the root, its base name anchors
                        // a case-insensitive regex over the bound strRecordContent. The text
                        // before it is used as the folder to delete, or attach itself when there
                        // is no match.
                        if (IsInsideFolder(strAttach + strData, strAttachRoot) && System.IO.File.Exists(strAttach + strData))
                            System.IO.File.Delete(strAttach + strData);
                        else
                        {
                            Regex regT = new("(.*?)" + MyIO.SafeFileName(Path.GetFileNameWithoutExtension(strData)), RegexOptions.IgnoreCase);
                            Match matT = regT.Match(strRecordContent);
                            string strDir = matT.Success ? matT.Groups[1].Value : strAttach;
                            if (Directory.Exists(strDir) && IsInsideFolder(strDir, strAttachRoot))
                                Directory.Delete(strDir, true);
                        }

                        MyHttpContext.Redirect("/office/meeting/record_edit?isdeleted=true", "json");
                    }
                    else
                    {
                        // Without data, the folder is attach up to its last backslash; for
                        // example, ...\file\7\ and ...\file\7\x both give ...\file\7.
                        strAttach = strAttach.Replace("/", @"\");
                        string strDir = strAttach[..strAttach.LastIndexOf('\\')];
                        if (MyIO.IsDirectoryExist(strDir) && IsInsideFolder(strDir, strAttachRoot))
                            Directory.Delete(strDir, true);

                        MyHttpContext.Redirect("/office/meeting/record_edit?isdeleted=true", "json");
                    }
                }
                else
                {
                    MyHttpContext.Redirect("/office/meeting/record_edit?isdeleted=true", "json");
                }
            }

            return Page();
        }

        /// <summary>
        /// Cookie 中的纪要编号，须为当前用户所写；否则为 -1
        /// </summary>
        private static long OwnRecordId()
        {
            MeetingMinutesData objRecord = new MeetingMinutesData();
            objRecord.Get(MyCookie.DecryptNumber(new MyVariableClientCore().GetCookie("intRecordId"), (long)MyMath.Pow(2, 40), objRecord.Crystal));
            // Ownership compares the decimal text of Participant with the UserId signature.
            return objRecord.Id > 0 && objRecord.Participant.ToString() == MyAuth.GetSignature("UserId") ? objRecord.Id : -1;
        }

        /// <summary>
        /// Unlike IsInsideFolder in new2Model, this one does not trim strPath. The root given with
        /// a trailing separator therefore counts as inside itself, while the root without one does
        /// not.
        /// </summary>
        private static bool IsInsideFolder(string strPath, string strBase)
        {
            string strFullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(strBase)) + Path.DirectorySeparatorChar;
            string strFullPath = Path.GetFullPath(strPath);
            return strFullPath.StartsWith(strFullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
