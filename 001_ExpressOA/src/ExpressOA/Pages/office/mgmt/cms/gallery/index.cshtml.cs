/*
 * Lists gallery posts one page at a time for users who manage the gallery section. OnGet takes the
 * page size from YuiConfig.PageSize, stops with a message when the user lacks manage rights, and
 * otherwise fills dtbCmsPost and TotalItems for the requested page. TotalPages is derived from
 * those two values for the pager.
 */
using System;
using System.Data;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalPages
        {
            // Rounds up: 41 items with a page size of 20 gives 2.05, which becomes 3 pages.
            get { return (long)Math.Ceiling(decimal.Divide(TotalItems, PageSize)); }
        }

        public long TotalItems;
        public int PageSize;
        public string strPager;
        public DataTable dtbCmsPost;
        public string strMessage;


        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            PageSize = ExpressOA.Models.YuiConfig.PageSize;
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
            {
                strMessage = "很抱歉！您没有管理此栏目的权限。";
                return;
            }
            // A page number below 1, including the default 0 when no pager is given, is raised to
            // 1.
            dtbCmsPost = ExpressOA.Models.CmsPosts.List(intTypeId, false, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
        }

        /// <summary>
        /// Builds the thumbnail markup for one list row; a postId that isn't a number yields an
        /// empty string.
        /// </summary>
        public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
        {
            return long.TryParse(postId, out long lngPostId) ? ExpressOA.Models.CmsPosts.ImageTag(lngPostId, homePicture) : "";
        }
    }

}
