/*
 * Redirects a download request for a form attachment: the attach_id from the query string must
 * match a stored form-file record, and the workflow manager then resolves it to an attachment. The
 * browser goes to that attachment's download URL, or to the error page with a 404 code if either
 * step fails.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA;
using ExpressOA.Pages.users;
using ExpressFlow.Data;
using ExpressFlow.Shared.Interfaces;

namespace ExpressOA.Pages.flow.form.design
{
    [Authorize]
    public partial class downloadModel : PageModel
    {
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "attach_id", SupportsGet = true)]
        public string strAttachId { get; set; }

        public ActionResult OnGetAsync()
        {
            // The && short-circuits, so the attachment lookup runs only after a matching form-file
            // record is found.
            if (this.ValidateAttachId(strAttachId) == true && this.WFManager.GetAttachmentData(strAttachId, out IWonderAttach wonderAttach))
            {
                return new RedirectResult(wonderAttach.DownloadUrl);
            }
            return new RedirectResult("/mspx.error?code=" + StatusCodes.Status404NotFound.ToString());
        }

        public bool ValidateAttachId(string attachId)
        {
            return this._mdDb.Exists<MDFormFile>(p => p.OrderById().WhereId(attachId));
        }
    }
}
