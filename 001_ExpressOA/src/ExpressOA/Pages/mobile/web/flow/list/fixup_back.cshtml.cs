/*
 * Mobile version of the desktop fixup_back page. Each handler passes three things to
 * ExpressOA.Code.MobileFlowPage.Run: this page, a new desktop fixup_backModel and a lambda naming
 * the matching desktop handler. The run id is bound from run_id on both GET and POST, while the
 * process selection binds only from posted forms.
 */
using ZalvaDex.Base;
using ZalvaDex.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System.Diagnostics.Contracts;

namespace ZalvaDex.Pages.mobile.web.flow.list
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class fixup_backModel : PageModel
    {
        private readonly IStringLocalizer<fixup_backModel> _stringLocalizer;

        /// <summary>
        /// A missing run_id leaves 0, and a non-numeric one leaves 0 and records a model state
        /// error.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        /// <summary>
        /// These have no SupportsGet, so they bind only on POST and model binding leaves them null
        /// on GET.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listPrcsId { get; set; }
        [BindProperty]
        public string strPrcsId { get; set; }

        public string strRunName;
        public string strMenu;
        public string strMessage;

        private List<SelectListItem> prcsItems;

        public fixup_backModel(IStringLocalizer<fixup_backModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        string prcsValue = "";
        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_backModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_backModel(null), page => page.OnPost());
        }
    }

}
