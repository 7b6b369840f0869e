/*
 * Serves the edit page for an existing announcement, for users with update rights on the
 * announcement module. OnGet loads the announcement and its first recipient row, then builds HTML
 * display strings (ToName, ToUserName) from several lookup queries, most of which fail softly by
 * putting the exception text in strMessage. OnPost checks the privilege again and validates the
 * temp-upload path. It then handles at most one uploaded file, rebuilds the "*"-separated
 * attachment list and stages recipient and announcement changes on one DbContext, which are
 * written only by the final SaveChanges. OnGetDeleteFile and OnGetHomePicture are small handlers
 * the form calls for OSS deletion and rich-text editor replies.
 */
using ZalvaDex.Auth;
using ZalvaDex.Code;
using ZalvaDex.Unrestricted;
using ZalvaDex.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Web;

namespace ZalvaDex.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Every handler requires an authenticated user, and the antiforgery attribute adds token
    /// validation to the handlers.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        /// <summary>
        /// Supplies every user-facing message key and the all-department and all-user hint texts.
        /// </summary>
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        /// <summary>
        /// Bound from "id" on GET and POST; OnGet parses "id" again into lngAnnouncementId, while
        /// OnPost uses this value to find the recipient row it updates first.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        /// <summary>
        /// OnGet reads the same "pager" value again into lngPage.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }


        /// <summary>
        /// Recipient scope; "ALLDEPT_PRIV" is shown as the all-departments hint, anything else is
        /// resolved by lookups, and OnPost trims trailing commas before storing it.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        /// <summary>
        /// HTML text built by OnGet, one entry per line, each ending in "&lt;BR&gt;".
        /// </summary>
        [BindProperty]
        public string ToName { get; set; }

        /// <summary>
        /// "ALL_USER" is shown as the all-users hint; OnPost trims trailing commas like ToId.
        /// </summary>
        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string ToUserName { get; set; }

        /// <summary>
        /// OnGet sets this from IsComPriv == 1, but OnPost ignores the bound value and reads the
        /// "strIsImportant" checkbox instead.
        /// </summary>
        [BindProperty]
        public bool isImportant { get; set; } = true;

        [BindProperty]
        public string strSubject { get; set; }

        /// <summary>
        /// Filled with DateTime.ToString on GET and read back with DateTime.Parse on POST, both
        /// under the current culture; an unparsable value throws inside the final try, so
        /// SaveChanges is skipped and the recipient changes staged earlier are not written either.
        /// </summary>
        [BindProperty]
        public string strBeginDate { get; set; }

        [BindProperty]
        public string strEndDate { get; set; }

        /// <summary>
        /// OnPost saves the content read through Tools.Request2Str("strAnnouncementContent"), not
        /// this bound value.
        /// </summary>
        [BindProperty]
        public string strAnnouncementContent { get; set; }

        /// <summary>
        /// OnPost saves the "strDBRichtext" form field instead of this bound value.
        /// </summary>
        [BindProperty]
        public string strAnnouncementRichtext { get; set; }

        /// <summary>
        /// Posted path of a temp upload; OnPost strips its last segment to get the temp directory.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }

        /// <summary>
        /// On GET this comes from "id"; on POST it comes from "intAnnouncementID" and is the key
        /// for the attachment entries, the second recipient update and the announcement lookup.
        /// </summary>
        private long lngAnnouncementId = 0;


        private long lngPage = 0;

        /// <summary>
        /// Session id plus "_" and the user name; it prefixes new file names and attachment
        /// entries, and near the end of OnPost it holds the announcement content instead.
        /// </summary>
        private string strSessionKey = "";

        /// <summary>
        /// Built from the same session and user parts as strSessionKey, then given an "_AT" suffix
        /// and passed through Tools.GetXxxGccDirname.
        /// </summary>
        private string strAttachDir = "";

        /// <summary>
        /// Name of the single file handled in OnPost; left empty when nothing is uploaded.
        /// </summary>
        private string strUploadFileName = "";

        /// <summary>
        /// Stored name from GetNewFileName; empty means no upload, which selects the
        /// attachment-list branch. The removal loop later uses it for the "&lt;key&gt;_AT_" prefix.
        /// </summary>
        private string strNewFileName = "";

        /// <summary>
        /// Only affects the recipient check: blank recipients are rejected only when a subject is
        /// given.
        /// </summary>
        private bool isSubjectEmpty = false;
        /// <summary>
        /// Holds the "strIsImportant" checkbox value first, and later the "strCMS" flag.
        /// </summary>
        private string strFlag = "";
        /// <summary>
        /// Cleared to "" and not read by the shown handlers.
        /// </summary>
        private string strNote = "";
        /// <summary>
        /// The piece of the attachment list cut out in each pass of the removal loop.
        /// </summary>
        private string strOldAttachment = "";

        /// <summary>
        /// Rich text taken from the "strDBRichtext" form field.
        /// </summary>
        private string strRichtext = "";
        /// <summary>
        /// Entries of the form "&lt;id&gt;@&lt;name&gt;", each ending in "*", as stored in the
        /// Attachment column.
        /// </summary>
        private string strAttachmentList = "";
        /// <summary>
        /// Entry for the newly uploaded file; empty name part when nothing was uploaded.
        /// </summary>
        private string strCurrentAttachment = "";
        /// <summary>
        /// Initialized to "" and not assigned by the shown handlers.
        /// </summary>
        public string strAttach = "";
        /// <summary>
        /// Upload limit in bytes, derived from the AttachSize setting in megabytes.
        /// </summary>
        public long intMaxFileSize = 0;
        /// <summary>
        /// Raw AttachSize setting, kept for the form.
        /// </summary>
        public string strAttachMaxSize = "";

        /// <summary>
        /// Set only after the temp path passes validation, so an early return leaves it false.
        /// </summary>
        public bool isPost = false;
        /// <summary>
        /// Either an HTML message from OA.HtmlTools.Message or raw exception text; a later failure
        /// overwrites an earlier one.
        /// </summary>
        public string strMessage = "";
        /// <summary>
        /// Status text for the file copy step; setting it does not stop the save.
        /// </summary>
        public string strStorageError = "";

        /// <summary>
        /// Checks the update privilege, loads the announcement into the bound fields and builds the
        /// recipient display strings. A failed permission check returns before any data is loaded.
        /// </summary>
        public void OnGet()
        {
            // get the announcement
            lngAnnouncementId = Tools.Conv2Long(Tools.Request2Str("id"));
            // Parses "pager" into lngPage.
            lngPage = Tools.Conv2Int(Tools.Request2Str("pager"));

            // Without update rights on the announcement module the page shows only the message;
            // every bound field keeps its default.
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(
                OA.MyOfficeDefine.OFFICE_ANNT,
                OA.MyOfficeDefine.PRIV_UPDATE
                ))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_MOD_PERMISSION"], "", true);
                return;
            }

            using MyDbContext dbContext = Tools.GetDbContext();

            // Looks the record up by the parsed "id"; a missing record yields MSG_NO_DATA, with
            // "anls" passed as the message's second argument.
            OfficeAnnouncement officeAnnouncement = dbContext.OfficeAnnouncement
                .Where(o => o.AnnouncementId == lngAnnouncementId)
                .FirstOrDefault();
            if (officeAnnouncement == null)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_DATA"], "anls", true);
                return;
            }

            // now edit our announcement
            strSubject = officeAnnouncement.Subject;
            // Uses the current culture's default date format, which OnPost's DateTime.Parse reads
            // back.
            strBeginDate = officeAnnouncement.BeginDate.ToString();
            strEndDate = officeAnnouncement.EndDate.ToString();
            strAnnouncementContent = officeAnnouncement.AnnouncementContent;
            strAnnouncementRichtext = officeAnnouncement.AnnouncementRichtext;
            // IsComPriv 1 means important; any other value clears the checkbox.
            isImportant = officeAnnouncement.IsComPriv == 1;

            // Only the first recipient row for the announcement is used for both display strings.
            OfficeAnnouncementToId office_announcement_to_id = dbContext.OfficeAnnouncementToId
            .Where(o => o.AnnouncementId == lngAnnouncementId)
            .FirstOrDefault();

            ToId = office_announcement_to_id.ToId;
            ToUser = office_announcement_to_id.ToUser;

            // Both strings are built by appending, so they start empty.
            ToName = "";
            ToUserName = "";

            // The all-departments value replaces the three lookups below with a single localized
            // hint.
            if (ToId == "ALLDEPT_PRIV")
            {
                ToName = _stringLocalizer["ALL_DEPARTMENT_HINT"];
            }
            else
            {
                // Each of the three lookups has its own try, so a failed query keeps the names
                // already appended and only sets strMessage; OnGet then carries on.
                try
                {
                    // with possibly multiple comma separate values
                    DataTable dtbPrivOther = Tools.GetDataTable(dbContext,
                    @"SELECT STND_PRIV_NO FROM STND_PRIV WHERE STND_PRIV_NO IN(SELECT STND_PRIV_NO FROM PRIV_OTHER WHERE PRIV_OTHER_NO IN:!__PRIV_OTHER_ID__!(SELECT PRIV_OTHER_ID FROM OFFICE_ANNOUNCEMENT_TO_ID WHERE ANNOUNCEMENT_ID = :ANNOUNCEMENT_ID))",
                    new DataParameter[] {
                        new DataParameter {
                        // Size 4000 leaves room for a long comma-separated list.
                        ParameterName="PRIV_OTHER_ID",
                        Size=4000,
                        DbType=DbType.String,
                        Direction=ParameterDirection.Input,
                        Value=Tools.Nvl(office_announcement_to_id.PrivOtherId)
                        }
                    , new DataParameter {
                        ParameterName="ANNOUNCEMENT_ID",
                        Size=0,
                        DbType=DbType.Decimal,
                        Direction=ParameterDirection.Input,
                        Value=office_announcement_to_id.AnnouncementId
                        }
                    }
               );

                    // now these STND_PRIV_NO look like
                    // 65,70

                    for (int i = 0; i < dtbPrivOther.Rows.Count; i++)
                    {
                        // Numbers are mapped through StndPriv.CANDIDATES; numbers not in that map
                        // are skipped, and a null name adds nothing. For rows 65 and 70 that are
                        // both found, the result is "<name65><BR><name70><BR>".
                        if (ZalvaDex.Models.StndPriv.CANDIDATES.TryGetValue(Tools.Conv2Int(dtbPrivOther.Rows[i][0]), out string no))
                        {
                            ToName = ToName + (no == null ? "" : no + "<BR>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    strMessage = ex.Message;
                }

                try
                {
                    // Distinct department names are appended after the privilege names in the same
                    // ToName.
                    DataTable dtbDepartment = Tools.GetDataTable(dbContext,
                        @"SELECT DISTINCT DEPT_NAME FROM DEPARTMENT WHERE DEPT_ID IN:!__DEPT_ID__!(SELECT DEPT_ID FROM OFFICE_ANNOUNCEMENT_TO_ID WHERE ANNOUNCEMENT_ID = :ANNOUNCEMENT_ID)",
                        new DataParameter[] {
                            new DataParameter{
                                ParameterName="DEPT_ID",
                                Size=4000,
                                DbType=DbType.String,
                                Direction=ParameterDirection.Input,
                                Value=Tools.Nvl(office_announcement_to_id.DeptId)
                            },
                            new DataParameter {
                                    ParameterName="ANNOUNCEMENT_ID",
                                    Size=0,
                                    DbType=DbType.Decimal,
                                    Direction=ParameterDirection.Input,
                                    Value=office_announcement_to_id.AnnouncementId
                                }
                        });

                    // Each department name gets its own "<BR>" line.
                    for (int i = 0; i < dtbDepartment.Rows.Count; i++)
                    {
                        ToName = ToName + Tools.Nvl(dtbDepartment.Rows[i][0]) + "<BR>";
                    }
                }
                catch (Exception ex)
                {
                    strMessage = ex.Message;
                }

                try
                {
                    DataTable dtbUserInfo = Tools.GetDataTable(dbContext,
                       @"SELECT USER_NAME,DEPT_ID FROM USER_INFO WHERE USER_ID in:!__USER_ID__!(SELECT USER_ID FROM OFFICE_ANNOUNCEMENT_TO_ID WHERE ANNOUNCEMENT_ID = :ANNOUNCEMENT_ID)",
                       new DataParameter[] {
                           new DataParameter{
                                ParameterName="USER_ID",
                                Size=4000,
                                DbType=DbType.String,
                                Direction=ParameterDirection.Input,
                                Value=Tools.Nvl(office_announcement_to_id.UserId)
                            },
                            new DataParameter {
                                    ParameterName="ANNOUNCEMENT_ID",
                                    Size=0,
                                    DbType=DbType.Decimal,
                                    Direction=ParameterDirection.Input,
                                    Value=office_announcement_to_id.AnnouncementId
                                }
                       }
                   );

                    for (int i = 0; i < dtbUserInfo.Rows.Count; i++)
                    {
                        // Each user is shown as "USER_NAME(DEPT_ID)<BR>".
                        ToName = ToName + Tools.Nvl(dtbUserInfo.Rows[i]["USER_NAME"]) + "(" + Tools.Nvl(dtbUserInfo.Rows[i]["DEPT_ID"]) + ")<BR>";
                    }
                }
                catch (Exception ex)
                {
                    strMessage = ex.Message;
                }

            }

            // The all-users value is shown as a hint with no lookup.
            if (ToUser == "ALL_USER")
            {
                ToUserName = _stringLocalizer["ALL_USER_HINT"];
            }
            else
            {
                // Unlike the lookups above, a failure here returns, so the permission check below
                // is skipped.
                try
                {
                    // The user names come from the recipient row's UserId value, filtered by
                    // OFFICE_ANNOUNCEMENT_TO_USER.
                    DataTable dtbUserInfo = Tools.GetDataTable(dbContext,
                        @"SELECT USER_NAME FROM USER_INFO WHERE USER_ID IN :!__USER_ID__!(SELECT USER_ID FROM OFFICE_ANNOUNCEMENT_TO_USER WHERE ANNOUNCEMENT_ID = :ANNOUNCEMENT_ID)",
                            new DataParameter[] {
                                new DataParameter {
                                    ParameterName="USER_ID",
                                    Size=4000,
                                    DbType=DbType.String,
                                    Direction=ParameterDirection.Input,
                                    Value=Tools.Nvl(office_announcement_to_id.UserId)
                                },
                                new DataParameter {
                                        ParameterName="ANNOUNCEMENT_ID",
                                        Size=0,
                                        DbType=DbType.Decimal,
                                        Direction=ParameterDirection.Input,
                                        Value=office_announcement_to_id.AnnouncementId
                                }
                            }
                    );

                    for (int i = 0; i < dtbUserInfo.Rows.Count; i++)
                    {
                        // Only names are listed, with no department.
                        ToUserName = ToUserName + dtbUserInfo.Rows[i]["USER_NAME"] + "<BR>";
                    }
                }
                catch (Exception ex)
                {
                    strMessage = ex.Message;
                    return;
                }

            }

            // Runs only when the announcement targets all departments and all users, SystemPriv is
            // not "00000000", and the user lacks privilege "0152". The user then needs a USER_INFO
            // row with their own id, APPELLATION_NO "0152" and a status other than
            // StaffStatus.retirement.
            if (OA.Skin1.MySkin.SystemPriv != "00000000" && ToId == "ALLDEPT_PRIV" && ToUser == "ALL_USER" && !OA.Fun.isUserPriv("0152"))
            {
                DataTable dtbUserInfo = Tools.GetDataTable(dbContext,
                    @"SELECT USER_ID FROM USER_INFO WHERE RUNNING_FLAG_DESC<>:RUNNING_FLAG_DESC AND APPELLATION_NO = :APPELLATION_NO AND USER_ID = :USER_ID",
                    new DataParameter[] {
                        new DataParameter {
                            ParameterName="RUNNING_FLAG_DESC",
                            Size=0,
                            SourceColumn=null,
                            SourceVersion=DataRowVersion.Default,
                            Value=ZalvaDex.Auth.StaffStatus.retirement,
                            DbType=DbType.String,
                            Direction=ParameterDirection.Input
                        },
                        new DataParameter {
                            ParameterName="APPELLATION_NO",
                            Size=0,
                            DbType=DbType.String,
                            Direction=ParameterDirection.Input,
                            Value="0152"
                        },
                        new DataParameter {
                            ParameterName="USER_ID",
                            Size=0,
                            DbType=DbType.Decimal,
                            Direction=ParameterDirection.Input,
                            Value=OA.Skin1.MySkin.PostUserId
                        }
                    });

                // No such row adds MSG_NO_PERMISSION, but the fields loaded above stay filled.
                if (dtbUserInfo.Rows.Count == 0)
                {
                    strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_PERMISSION"], "", true);
                    return;
                }
            }
        }



        /// <summary>
        /// Saves the edited announcement. Steps run in this order: privilege check, attachment-name
        /// decoding, temp-path validation, recipient update, upload of at most one file, attachment
        /// list rebuild, then one SaveChanges. Any return before the end writes nothing to the
        /// database.
        /// </summary>
        public void OnPost()
        {
            // Used only when the storage mode is "OSS".
            OSS oSS = new();
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_ANNT, OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_MOD_PERMISSION"], "", true);
                return;
            }
            
            // set the parameter into the page which will submit the html form
            strAttachMaxSize = ZalvaDex.Define.SYS_PARA.AttachSize;
            // A setting of "10" gives 10 × 1024 × 1024 = 10485760 bytes.
            intMaxFileSize = Tools.Conv2Int(strAttachMaxSize) * 1024 * 1024;

            // Prefixes new file names and attachment entries for this user's session.
            strSessionKey = HttpContext.Session.Id;


            // A null Name still appends "_", leaving a trailing underscore.
            if (HttpContext.User.Identity != null)
            {
                strSessionKey = strSessionKey + "_" + HttpContext.User.Identity.Name;
            }
            // Built from the same parts as strSessionKey, later given an "_AT" suffix.
            strAttachDir = HttpContext.Session.Id;

            if (HttpContext.User.Identity != null)
            {
                strAttachDir = strAttachDir + "_" + HttpContext.User.Identity.Name;
            }

            // The rich text comes from "strDBRichtext", not the bound strAnnouncementRichtext.
            strRichtext = Request.Form["strDBRichtext"];
            strAttachmentList = Request.Form["ATTACHMENT"];

            // Each posted ATTACHMENT_FILENAME value becomes one array entry.
            string[] strFormFileNames = Request.Form["ATTACHMENT_FILENAME"]; // 文件名 某种编码，需要编码后才能用

            // 遍历并解码文件名
            string[] strDecodedFileNames = new string[strFormFileNames.Length];

            // Attachment entries are matched to decoded names by position.
            string[] attachmentArray = strAttachmentList.Split("*");

            if (strDecodedFileNames.Length > 0)
            {
                for (int i = 0; i < strFormFileNames.Length; i++)
                {
                    string str = HttpUtility.UrlDecode(strFormFileNames[i]);

                    if (str.Contains(','))
                    {
                        typepost tp = System.Text.Json.JsonSerializer.Deserialize<typepost>(str, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                        strDecodedFileNames[i] = tp.TempFile;

                        attachmentArray[i] = tp.AttachId;
                    }
                    else
                    {
                        strDecodedFileNames[i] = str;
                    }

                }
            }

            // Rejoins the possibly replaced entries with "*".
            strAttachmentList = string.Join("*", attachmentArray);

            // With "tmp/abc/a.png/", the trim gives "tmp/abc/a.png", GetFileName gives "a.png",
            // and TempGuid becomes "tmp/abc/".
            strTempGuid = strTempGuid.TrimEnd('/');

            string TempGuid = this.strTempGuid.Substring(0, this.strTempGuid.Length - Path.GetFileName(this.strTempGuid).Length);
            // Any ".." segment or rooted path ends the request with MSG_UPLOAD_INVALID before
            // isPost is set.
            if (TempGuid.Split('/', '\\').Contains("..") || Path.IsPathRooted(TempGuid))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_UPLOAD_INVALID"], "", false);
                return;
            }
            // Joins the temp upload root and the validated relative folder.
            string strTempDir = Path.Combine(
                Define.SYS_PARA.UPLOAD_PATH_TEMP,
                TempGuid
            );

            isPost = true;


            // The result is assigned to strAttachDir and not read again in this handler.
            strAttachDir = Tools.GetXxxGccDirname(strAttachDir + "_AT");
            // An HTML checkbox posts "on" when ticked and nothing otherwise, so any other value
            // means not important.
            strFlag = Tools.Request2Str("strIsImportant");

            int intIsImportant;
            if (strFlag == "on")
            {
                intIsImportant = 1;
            }
            else
            {
                intIsImportant = 0;
            }

            using var dbContext = Tools.GetDbContext();

            // Used only by the recipient check below.
            isSubjectEmpty = Tools.isEmpty(strSubject);

            // Only holders of privilege "211" may change recipients; blank recipients with a
            // non-empty subject end the request with MSG_NEW_INVALID.
            if (OA.Fun.isUserPriv("211"))
            {
                if (Tools.isEmpty(ToId) && Tools.isEmpty(ToUser) && !isSubjectEmpty)
                {
                    strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NEW_INVALID"], "", true);
                    return;
                }
                // Strips trailing commas, so "3,5," is stored as "3,5".
                ToId = ToId?.TrimEnd(',');
                ToUser = ToUser?.TrimEnd(',');
                // This row is found by the bound "id", and the update is only staged until
                // SaveChanges.
                OfficeAnnouncementToId officeAnnouncementToId = dbContext.OfficeAnnouncementToId.Where(e => e.AnnouncementId == intAnnouncementId).FirstOrDefault();
                officeAnnouncementToId.ToId = ToId;
                officeAnnouncementToId.ToUser = ToUser;
                dbContext.OfficeAnnouncementToId.Update(officeAnnouncementToId);
            }

            // Makes sure the temp folder and the announcement module's upload folder for this user
            // and department exist under the web root.
            OA.HttpHelper.CreateDirectory(MapPath(Define.SYS_PARA.UPLOAD_PATH_TEMP + TempGuid));
            OA.HttpHelper.CreateDirectory(MapPath(
                ZalvaDex.OA.MyFunPath.UploadGetPhyPath(
                    OA.MyOfficeDefine.MODULE_MGMT,
                    OA.Skin1.MySkin.PostDeptId,
                    OA.Skin1.MySkin.PostUserId,
                    OA.MyOfficeDefine.OFFICE_ANNT,
                    "",
                    ""
                )));

            // Only the first file with a non-empty name is handled; the break ends the loop. An
            // invalid name or an oversize file returns with a message, so nothing is saved.
            foreach (var file in Request.Form.Files)
            {
                if (file != null)
                {
                    strUploadFileName = file.FileName;
                    if (strUploadFileName != "")
                    {
                        if (!OA.UploadHelper.IsValidUploadedFilename(file))
                        {
                            strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_UPLOAD_INVALID"], "", false);
                            return;
                        }
                        if (file.Length > intMaxFileSize)
                        {
                            strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_ATTACH_SIZE"], "", false);
                            return;
                        }

                        // Keeps only the file name part, and GetNewFileName builds the stored name
                        // from the session key.
                        strUploadFileName = Tools.GetFileName(strUploadFileName);
                        strNewFileName = ZalvaDex.OA.MyFunPath.GetNewFileName(strSessionKey, strUploadFileName);

                        // In OSS mode the file is sent to the bucket under the temp-dir key; then,
                        // in both modes, OA.HttpHelper.CopyFile is called on the mapped temp path.
                        if (Tools.UploadStorage == "OSS")
                        {
                            if (OA.UploadHelper.IsValidUploadedFilename(file))
                            {
                                oSS.OssUploadDir(Tools.GetOssClient(), Define.SYS_PARA.OSS_BUCKET, Path.Combine(strTempDir, strNewFileName), file.FileName);
                            }

                            // Preset status text, overwritten if the copy step fails.
                            strStorageError = "本地即将上传到OSS";

                            if (!OA.HttpHelper.CopyFile(MapPath(Path.Combine(strTempDir, strNewFileName))))
                            {
                                // A failed copy records a message naming the file but does not
                                // stop the save.
                                strStorageError = "拷贝文件" + strNewFileName + "失败";
                            }
                        }
                        else
                        {
                            if (!OA.HttpHelper.CopyFile(MapPath(Path.Combine(strTempDir, strNewFileName))))
                            {
                                strStorageError = "拷贝文件" + strNewFileName + "失败";
                            }
                        }

                        break;

                    }
                }
            }
            // This id keys the new attachment entries, the second recipient update and the
            // announcement lookup below.
            lngAnnouncementId = Tools.Conv2Long(Tools.Request2Str("intAnnouncementID"));

            string strCmsAttachment;

            strCmsAttachment = Tools.Request2Str("strCMSAttachment");

            if (Tools.Nvl(strAttachmentList) == "")
            {
                if (Tools.Nvl(strNewFileName) == "")
                {
                    strAttachmentList = Tools.Conv2Str(lngAnnouncementId) + "@" + strCmsAttachment + "*";
                }
                else
                {
                    if (strCmsAttachment == "")
                    {
                        strAttachmentList = Tools.Conv2Str(lngAnnouncementId) + "@" + strSessionKey + "_at_" + strUploadFileName + "*";
                    }
                    else
                    {
                        strAttachmentList = Tools.Conv2Str(lngAnnouncementId) + "@" + strCmsAttachment + "*";
                    }
                }
            }
            else
            {
                // With a non-empty list, this is the entry the current upload would produce; its
                // name part is empty when nothing was uploaded.
                strCurrentAttachment = (Tools.Conv2Str(lngAnnouncementId) + "@" + strSessionKey + "_at_" + strUploadFileName + "*");

                // Each pass cuts from the first case-insensitive "<key>_AT_" through the next "*"
                // and removes every copy of that text. It repeats while the current entry still
                // appears after the start of the list.
                while (strAttachmentList.IndexOf(strCurrentAttachment) > 0)
                {
                    strNewFileName = strSessionKey + "_AT_";
                    strOldAttachment = Tools.Nvl(strAttachmentList);
                    strOldAttachment = strOldAttachment.Substring(strOldAttachment.IndexOf(strNewFileName, StringComparison.OrdinalIgnoreCase));
                    strOldAttachment = strOldAttachment.Substring(0, strOldAttachment.IndexOf("*") + 1);
                    strAttachmentList = strAttachmentList.Replace(strOldAttachment, "");
                }

                // Without a CMS attachment, old copies of the current entry are removed and it is
                // appended once at the end.
                if (strCmsAttachment == "")
                {
                    strAttachmentList = strAttachmentList.Replace(strCurrentAttachment, "");
                    strAttachmentList = strAttachmentList + Tools.Conv2Str(lngAnnouncementId) + "@" + strSessionKey + "_at_" + strUploadFileName + "*";
                }
                else
                {
                    // The "strCMS" flag picks between adding the CMS attachment and adding the
                    // "@EMPTY!@EMPTY!" placeholder entry.
                    strFlag = Tools.Request2Str("strCMS");

                    if (strFlag == "CMS")
                    {
                        strAttachmentList = strAttachmentList + Tools.Conv2Str(lngAnnouncementId) + "@" + strCmsAttachment + "*";
                    }
                    else
                    {
                        strAttachmentList = strAttachmentList + Tools.Conv2Str(lngAnnouncementId) + "@EMPTY!" + "@EMPTY!" + "*";
                    }
                }
            }

            // An exception here returns before the announcement is saved, which also drops the
            // staged recipient update.
            try
            {
                OfficeAnnouncementToId office_announcement_to_id = dbContext.OfficeAnnouncementToId
                    .Where(o => o.AnnouncementId == lngAnnouncementId)
                    .FirstOrDefault();

                // Find looks the row up by primary key, using the "intAnnouncementID" value.
                OfficeAnnouncementToId officeAnnouncementToId = dbContext.OfficeAnnouncementToId.Find(lngAnnouncementId);
                // Under privilege "211", the trimmed recipients are staged again on this row.
                if (OA.Fun.isUserPriv("211"))
                {
                    officeAnnouncementToId.ToId = ToId;
                    officeAnnouncementToId.ToUser = ToUser;
                    dbContext.OfficeAnnouncementToId.Update(officeAnnouncementToId);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
                return;
            }

            // The announcement content is read straight from the request; strSessionKey now holds
            // the content, not a session key.
            strSessionKey = Tools.Nvl(Tools.Request2Str("strAnnouncementContent"));

            try
            {
                // One SaveChanges writes both recipient updates and these announcement fields; any
                // failure here only sets strMessage.
                OfficeAnnouncement officeAnnouncement = dbContext.OfficeAnnouncement
                        .Find(lngAnnouncementId);

                officeAnnouncement.AnnouncementContent = strSessionKey;
                officeAnnouncement.Attachment = strAttachmentList;
                officeAnnouncement.AnnouncementRichtext = strRichtext;
                officeAnnouncement.Subject = strSubject;
                officeAnnouncement.BeginDate = DateTime.Parse(strBeginDate);
                officeAnnouncement.EndDate = DateTime.Parse(strEndDate);
                officeAnnouncement.IsComPriv = intIsImportant;

                // Records local server time and the posting user as the last editor.
                officeAnnouncement.LastUpdateTime = DateTime.Now;
                officeAnnouncement.UpdateUserId = OA.Skin1.MySkin.PostUserId;

                dbContext.OfficeAnnouncement.Update(officeAnnouncement);

                dbContext.SaveChanges();
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }

            // Turns a virtual path into a physical one. With the web root at "/srv/www",
            // "~/upload/tmp" becomes "/srv/www/upload/tmp" after the leading ~, / and \ are
            // stripped; with no web root it uses ContentRootPath/wwwroot.
            string MapPath(string strVirtualPath)
            {
                IWebHostEnvironment webHostEnvironment = HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>();
                return Path.Combine(webHostEnvironment.WebRootPath ?? Path.Combine(webHostEnvironment.ContentRootPath, "wwwroot"), strVirtualPath.TrimStart('~', '/', '\\'));
            }
        }


        /// <summary>
        /// Needs the same update privilege, otherwise it returns 403. In OSS mode it deletes the
        /// object named by the "file" query value; it answers 200 either way and removes no local
        /// file.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(
                OA.MyOfficeDefine.OFFICE_ANNT,
                OA.MyOfficeDefine.PRIV_UPDATE
                ))
            {
                return Forbid();
            }

            OSS oSS = new();
            if (Tools.UploadStorage == "OSS")
            {
                oSS.OSSDelete(Tools.GetOssClient(), Define.SYS_PARA.OSS_BUCKET, Request.Query["file"]);
            }

            return new OkResult();
        }

        /// <summary>
        /// Replies to the editor with uploaded = 1 and echoes the NEW_FILENAME query value as
        /// redirecturl.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            // send it back to the rich text editor, which updates the text content itself
            return new OkObjectResult(new
            {
                uploaded = 1,
                redirecturl = Request.Query["NEW_FILENAME"].ToString()
            });
        }
    }
}
