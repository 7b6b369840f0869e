/*
 * Shows the images of one gallery post as a slideshow. OnGet reads the post within the gallery
 * section. If the post is not found, it sets a not-found message and leaves listImages null.
 * Otherwise it takes the post title and the post's list of images.
 */
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    public class slideshowModel : PageModel
    {
        private readonly IStringLocalizer<slideshowModel> _stringLocalizer;

        public slideshowModel(IStringLocalizer<slideshowModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long intPostIdValue = 0;
        string strFileGuidValue = null;

        public List<string> listImages;

        public string strPostTitle;

        public string strMessage;


        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strFileGuid { get; set; }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            // Read returns no message of its own, unlike ReadToManage, so the not-found text is
            // set here.
            System.Data.DataRow drPost = ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false);
            if (drPost == null)
            {
                strMessage = "找不到文章。";
                return;
            }
            strPostTitle = drPost["post_title"].ToString();
            // On the not-found path, listImages stays null, so the view must handle a null list.
            listImages = ExpressOA.Models.CmsPosts.Images(intPostId);
        }

    }
}
