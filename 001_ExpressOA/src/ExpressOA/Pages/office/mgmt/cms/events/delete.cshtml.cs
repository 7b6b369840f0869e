/*
 * Deletes an event post on a GET request that carries its id, then sends the browser back to the
 * event list at the page it came from. The post is removed only when the user may manage the event
 * section and the post can be read within that section. In every other case the redirect still
 * happens and nothing changes.
 */
using System.Web;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text.Encodings.Web;

using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.events
{
    [Authorize]
    public class deleteModel : PageModel
    {

        long intPostIdValue = 0;
        long intPageValue = 0;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Events);

        public void OnGet()
        {
            if (ExpressOA.Models.CmsPosts.CanManage(intTypeId) && ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false) != null)
                ExpressOA.Models.CmsPosts.Delete(intPostId);
            // When the pager query value is absent, intPage binds to 0, which gives index?pager=0.
            Response.Redirect("index?pager=" + intPage);
        }

    }
}
