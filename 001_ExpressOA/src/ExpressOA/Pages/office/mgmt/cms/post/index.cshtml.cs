/*
 * Lists the posts of one CMS type, a page at a time. OnGet resolves the type name and page size,
 * and picks up a msg query value left by redirects from the delete page. It then checks group read
 * permission and, if allowed, fetches the page of rows along with the total count.
 */
using System.Data;
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.cms.post
{
    [Authorize]
    public class indexModel : PageModel
    {
        #region "實作" v3.0

        #region "初始設定 v3.0"

        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string strTypeId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }


        /// <summary>
        /// Rounds up, so 45 items at a page size of 20 give 2.25 and then 3 pages, and 0 items give
        /// 0 pages.
        /// </summary>
        public long TotalPages
        {
            get { return (long)Math.Ceiling(TotalItems * 1.0 / PageSize); }
        }

        #endregion

        public long TotalItems;

        public int PageSize;

        public string strPager;

        public DataTable dtbCmsPost;

        private string strName;

        public string strMessage;

        #endregion

        public void OnGet()
        {
            // A missing or non-numeric type_id gives 0.
            int intTypeId = int.TryParse(strTypeId, out int intValue) ? intValue : 0;
            strTypeName = Models.CmsPosts.TypeName(intTypeId);
            PageSize = Models.YuiConfig.PageSize;
            // Read before the permission check, so a denial overwrites any redirected message.
            strMessage = Request.Query["msg"];
            if (!ValidationBLL.chkGroupReadAuth(strTypeId, HttpContext.RequestServices.GetRequiredService<UserInfo>().intPolicy))
            {
                strMessage = "很抱歉！您尚未擁有此類看板的讀取權限！";
                return;
            }
            // Math.Max makes a missing or 0 pager load page 1; TotalItems is filled through the
            // out argument.
            dtbCmsPost = Models.CmsPosts.List(intTypeId, false, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
        }


        /// <summary>
        /// Returns an empty string instead of null when no name is set.
        /// </summary>
        public string strTypeName
        {
            set { strName = value; }
            get
            {
                if (strName == null)
                    strName = "";
                return strName;
            }
        }

        #endregion
    }
}
