/*
 * Mobile version of the desktop free_complete page. GET and POST each pass three things to
 * MobileFlowPage.Run: this page, a new desktop free_completeModel created with a null localizer,
 * and a lambda naming the desktop handler. Only run_id is bound, on both verbs.
 */
using ZalvaDex.Base;
using ZalvaDex.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ZalvaDex.Pages.mobile.web.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_completeModel : PageModel
    {
        private readonly IStringLocalizer<free_completeModel> _stringLocalizer;

        /// <summary>
        /// An absent run_id leaves 0, and a value outside the long range fails binding and also
        /// leaves 0 with a model state error.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

		public string strRunName;
		public DataView dvwPassed;
		public string strMenu;
		public string strMessage;
        public free_completeModel(IStringLocalizer<free_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_completeModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_completeModel(null), page => page.OnPost());
        }
    }

}
