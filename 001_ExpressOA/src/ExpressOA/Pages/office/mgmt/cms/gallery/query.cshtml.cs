/*
 * Searches gallery posts by title and time range. GET renders an empty form. POST checks the
 * manage permission and, if it is granted, lists the matches as the first page with a page size of
 * 1000, with the count returned in TotalItems. For each row, the view can call
 * DisplayGalleryThumbnail to build a thumbnail tag.
 */
using System.Web;
using System.Data;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using ExpressOA.Models;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strBeginTime { get; set; }

        [BindProperty]
        public string strEndTime { get; set; }

        string strLoginUserId;
        string strLoginUserName;

        string strCulture;

        public bool isPost = false;
        public long TotalItems = 0;

        public DataTable dtbCmsPost;
        public string strMessage;

        public void OnGet()
        {

        }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnPost()
        {
            isPost = true;
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
            {
                strMessage = "很抱歉！您没有管理此栏目的权限。";
                return;
            }
            // The query asks for page 1 with a size of 1000, so more matches than that are not
            // shown in one result.
            dtbCmsPost = ExpressOA.Models.CmsPosts.List(intTypeId, false, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);
        }

        /// <summary>
        /// A postId that is not a whole number, such as "" or "12a", yields an empty string instead
        /// of an image tag.
        /// </summary>
        public string DisplayGalleryThumbnail(string postId, string attachmentId, string homePicture)
        {
            return long.TryParse(postId, out long lngPostId) ? ExpressOA.Models.CmsPosts.ImageTag(lngPostId, homePicture) : "";
        }

    }
}
