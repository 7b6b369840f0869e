/*
 * Creates or edits a CMS post of the type given by type_id, and handles two attachment actions.
 * Every handler first calls CanEdit, which loads the type name and upload size limit for the view
 * and checks group read permission, setting strMessage on denial. OnGet fills the bound fields
 * from an existing post. OnPost validates the title, confirms an existing post is still there,
 * saves it, stores any uploaded files and rebuilds the attachment list. DeleteFile and HomePicture
 * take file_guid from the query and redirect back to this page.
 */
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.office.mgmt.cms.post
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        #region "實作" v3.0

        #region "初始設定 v3.0"

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string strTypeId { get; set; }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToName { get; set; }

        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string ToUserName { get; set; }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strPostContent { get; set; }

        /// <summary>
        /// OnPost saves this rich-text content when it was posted, and falls back to strPostContent
        /// when it is null.
        /// </summary>
        [BindProperty]
        public string strPostContentRichtext { get; set; }

        [BindProperty]
        public Boolean isPublished { get; set; }

        [BindProperty]
        public Boolean isAllowComment { get; set; }

        [BindProperty]
        public string strTempGuid { get; set; }

        #endregion

        #region "檔案

        /// <summary>
        /// HTML list of the post's files, built by FileListHtml for the view.
        /// </summary>
        public string strAttach;

        #endregion

        #region "檔案 v3.0"

        /// <summary>
        /// Limit in megabytes from the MySqlData options; strAttachMaxSize shows it with a unit,
        /// for example 10 becomes "10MB".
        /// </summary>
        public long intMaxFileSize;

        public string strAttachMaxSize;

        #endregion

        private string _strTypeName;

        #endregion

        public Boolean isPost = false;

        public string strMessage, strStorageError;

        /// <summary>
        /// Returns an empty string, never null, until CanEdit sets the type name.
        /// </summary>
        public string strTypeName
        {
            get
            {
                if (_strTypeName == null)
                    _strTypeName = "";
                return _strTypeName;
            }
            set { _strTypeName = value; }
        }

        /// <summary>
        /// A missing or non-numeric type_id gives 0; for example "12" gives 12 and "abc" gives 0.
        /// </summary>
        private int intTypeId
        {
            get { return int.TryParse(strTypeId, out int intValue) ? intValue : 0; }
        }

        /// <summary>
        /// Type name and size limit are set before the permission check, so the view has them even
        /// when access is denied.
        /// </summary>
        private bool CanEdit()
        {
            strTypeName = Models.CmsPosts.TypeName(intTypeId);
            intMaxFileSize = HttpContext.RequestServices.GetRequiredService<IOptions<MySqlData>>().Value.intMaxFileSize;
            strAttachMaxSize = intMaxFileSize + "MB";
            if (ValidationBLL.chkGroupReadAuth(strTypeId, HttpContext.RequestServices.GetRequiredService<UserInfo>().intPolicy))
                return true;
            strMessage = "很抱歉！您尚未擁有此類看板的讀取權限！";
            return false;
        }

        public void OnGet()
        {
            // A denied user, or an id of 0 or less, gets a blank form for a new post.
            if (!CanEdit() || intPostId <= 0)
                return;
            System.Data.DataRow drPost = Models.CmsPosts.Read(intPostId, intTypeId, false);
            if (drPost == null)
            {
                strMessage = "很抱歉！該筆資料已不存在。";
                return;
            }
            ToId = drPost["to_id"].ToString();
            ToUser = drPost["to_user"].ToString();
            strPostTitle = drPost["post_title"].ToString();
            // Both content fields receive the stored content, so whichever editor the view renders
            // is filled.
            strPostContent = strPostContentRichtext = drPost["post_content"].ToString();
            // Flags are stored as integers: 1 means true, and any other value means false.
            isPublished = Convert.ToInt32(drPost["is_published"]) == 1;
            isAllowComment = Convert.ToInt32(drPost["is_allow_comment"]) == 1;
            strAttach = Models.CmsPosts.FileListHtml(intPostId);
        }

        public void OnPost()
        {
            // Set first so the view knows a submission happened even if a check below returns
            // early.
            isPost = true;
            if (!CanEdit())
                return;
            if (!TextValidation.ValidateTitle(strPostTitle, 1))
            {
                strMessage = "標題欄位尚未填寫或含有不合法的字元";
                return;
            }
            // Existence is checked only for a positive id; an id of 0 goes straight to Save.
            if (intPostId > 0 && Models.CmsPosts.Read(intPostId, intTypeId, false) == null)
            {
                strMessage = "很抱歉！該筆資料已不存在。";
                return;
            }
            // Save's return value replaces intPostId, so files and the attachment list use the id
            // Save returns.
            intPostId = Models.CmsPosts.Save(intPostId, intTypeId, strPostTitle, strPostContentRichtext ?? strPostContent, ToId, ToUser, isPublished, isAllowComment, WebUtility.GetIP());
            // Request.Form throws on a request without a form content type, so uploads are read
            // only when one is present.
            if (Request.HasFormContentType)
                Models.CmsPosts.SaveFiles(intPostId, Request.Form.Files);
            strAttach = Models.CmsPosts.FileListHtml(intPostId);
            strMessage = "儲存成功！";
        }

        #region "刪除附加檔 v3.0"

        /// <summary>
        /// Runs the file deletion only when permission holds, but always redirects back with the
        /// same type, id and pager.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            if (CanEdit())
                Models.CmsPosts.DeleteFile(intPostId, Request.Query["file_guid"]);
            return RedirectToPage("edit", new { type_id = strTypeId, id = intPostId, pager = intPage });
        }

        #endregion

        #region "上傳首頁圖片 v3.0"

        /// <summary>
        /// Same pattern as DeleteFile: the permission check guards the change, and the redirect
        /// runs in every case.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            if (CanEdit())
                Models.CmsPosts.SetHomePicture(intPostId, Request.Query["file_guid"]);
            return RedirectToPage("edit", new { type_id = strTypeId, id = intPostId, pager = intPage });
        }

        #endregion

        #endregion
    }
}
