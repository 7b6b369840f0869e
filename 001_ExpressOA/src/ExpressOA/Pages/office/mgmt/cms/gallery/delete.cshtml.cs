/*
 * Removes a gallery post and sends the browser back to the list page it came from, keeping the
 * pager value. The post is deleted only when the user may manage the gallery section and the post
 * can be read as belonging to that section.
 */
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    public class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            if (ExpressOA.Models.CmsPosts.CanManage(intTypeId) && ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false) != null)
                ExpressOA.Models.CmsPosts.Delete(intPostId);
            // The redirect runs whether or not anything was deleted, so a failed check shows no
            // message.
            Response.Redirect("index?pager=" + intPage);
        }

    }

}
