using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using StackExchange.Redis;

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

        public string strAttach;

        #endregion

        #region "檔案 v3.0"

        public long intMaxFileSize;

        public string strAttachMaxSize;

        #endregion

        private string _strTypeName;

        #endregion

        public Boolean isPost = false;

        public string strMessage, strStorageError;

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

        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;
        }

        #region "刪除附加檔 v3.0"

        public ActionResult OnGetDeleteFile()
        {
            return RedirectToPage("edit", new { type_id = strTypeId, id = intPostId, pager = intPage });
        }

        #endregion

        #region "上傳首頁圖片 v3.0"

        public ActionResult OnGetHomePicture()
        {
            return RedirectToPage("edit", new { type_id = strTypeId, id = intPostId, pager = intPage });
        }

        #endregion

        #endregion
    }
}
