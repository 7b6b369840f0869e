/*
 * Lists event posts for managers, one page at a time. OnGet reads the configured page size first.
 * If the user cannot manage the section, it stops with a permission message. Otherwise it fetches
 * the requested page, and the total count comes back through TotalItems for the pager.
 */
using System;
using System.Web;
using System.Data;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.events
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long intCurrentPageValue = 0;


        public long TotalItems = 0;
        public int PageSize;
        public string strPager;

        public DataTable dtbCmsPost;
        public string strMessage;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        /// <summary>
        /// The count rounds up: 45 items at a page size of 20 give 45 / 20 = 2.25, so 3 pages. Zero
        /// items give zero pages.
        /// </summary>
        public long TotalPages => (long)Math.Ceiling((double)TotalItems / (double)PageSize);


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Events);

        public void OnGet()
        {
            PageSize = ExpressOA.Models.YuiConfig.PageSize;
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
            {
                strMessage = "很抱歉！您没有管理此栏目的权限。";
                return;
            }
            // Page numbers below 1 are clamped to 1. This includes the 0 that binding yields when
            // pager is absent.
            dtbCmsPost = ExpressOA.Models.CmsPosts.List(intTypeId, false, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
        }

    }
}
