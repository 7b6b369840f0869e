/*
 * Searches learning posts by title and time range for users who manage the learning section. OnGet
 * only shows the empty form. OnPost checks manage rights and then fetches the matches into
 * dtbCmsPost, with the count in TotalItems.
 */
using System.Data;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        [BindProperty]
        public string strPostTitle { get; set; }
        [BindProperty]
        public string strBeginTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }

        /// <summary>
        /// True only after a search was posted, so the page can tell a first visit from a search
        /// with no results.
        /// </summary>
        public bool isPost;
        public long TotalItems;
        public DataTable dtbCmsPost;
        public string strMessage;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        public void OnGet()
        {
        }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Learning);

        public void OnPost()
        {
            isPost = true;
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
            {
                strMessage = "很抱歉！您没有管理此栏目的权限。";
                return;
            }
            // Fetches page 1 with a page size of 1000, so TotalItems can exceed the rows actually
            // shown.
            dtbCmsPost = ExpressOA.Models.CmsPosts.List(intTypeId, false, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);
        }

    }

}
