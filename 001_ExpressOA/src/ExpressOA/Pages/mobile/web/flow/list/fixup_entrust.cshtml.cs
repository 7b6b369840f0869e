/*
 * Mobile version of the desktop fixup_entrust page. GET and POST each forward to
 * MobileFlowPage.Run with this page, a fresh desktop fixup_entrustModel built with a null
 * localizer, and a lambda that chooses the desktop handler. Because a new desktop model is built
 * on every call, nothing carries over between requests through it. strToUserId and listToUserId
 * bind only on POST.
 */
using ZalvaDex.Base;
using ZalvaDex.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Diagnostics.Contracts;

namespace ZalvaDex.Pages.mobile.web.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_entrustModel : PageModel
    {
        private readonly IStringLocalizer<fixup_entrustModel> _stringLocalizer;

        /// <summary>
        /// Bound from run_id on both verbs, and 0 when the value is absent.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        [BindProperty]
        public List<SelectListItem> listToUserId { get; set; }
        [BindProperty]
        public string strToUserId { get; set; }

        /// <summary>
        /// Public fields are never model-bound, so these hold nothing taken from the request
        /// itself.
        /// </summary>
        public string strRunName;
        public DataView dvwPassed;
        public string strLitUser;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public bool isbtnSubmitVisible;
        public string strMenu;
        public string strMessage;

        private List<SelectListItem> toUserItems;

        public fixup_entrustModel(IStringLocalizer<fixup_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        string toUserValue = "";
        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_entrustModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_entrustModel(null), page => page.OnPost());
        }
    }

}
