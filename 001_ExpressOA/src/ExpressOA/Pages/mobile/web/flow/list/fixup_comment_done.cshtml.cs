/*
 * Mobile version of the desktop fixup_comment_done page. It has GET as its only handler, so it
 * forwards only the desktop OnGet through MobileFlowPage.Run, and run_id is bound from the
 * request.
 */
using ZalvaDex.Base;
using ZalvaDex.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.mobile.web.flow.list
{
    [Authorize]
    public class fixup_comment_doneModel : PageModel
    {
        private readonly IStringLocalizer<fixup_comment_doneModel> _stringLocalizer;

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        public string strMenu;
        /// <summary>
        /// Unlike strMenu, strMessage is a property, but without [BindProperty] it still receives
        /// no request value.
        /// </summary>
        public string strMessage { get; set; }

		string commentText = "";
        public fixup_comment_doneModel(IStringLocalizer<fixup_comment_doneModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_comment_doneModel(null), page => page.OnGet());
        }

    }

}
