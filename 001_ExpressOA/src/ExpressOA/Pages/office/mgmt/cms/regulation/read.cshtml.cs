using System.Data;
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        #region "實作" v3.0

        #region "初始設定 v3.0"

        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }

        #endregion

        public string strPostTitle, strDeptName, strUserName, strPostTime, strViewCount,
            strPostContent, strAttachment;

        public DataTable dtbCmsComment;

        public string strMessage;

        #endregion

        public void OnGet()
        {
        }

        public void OnGetDeleteReply()
        {
        }

        public void OnPost()
        {
        }
    }

    #endregion
}
