using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Searches are posted with an antiforgery token; a GET only shows the empty form.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
        }

        [BindProperty]
        public string? strSubject { get; set; }
        /// <summary>
        /// Both time bounds are nullable strings, so either may be left blank in the form.
        /// </summary>
        [BindProperty]
        public string? strBeginTime { get; set; }
        [BindProperty]
        public string? strEndTime { get; set; }

        /// <summary>
        /// Declared non-null with null!, so it must be set before any query uses it.
        /// </summary>
        private string strUserId = null!;
        private string? strQuery;
        private string? strDeptId;

        public bool isPost;

        public long TotalItems;

        public System.Data.DataTable dtbAnnouncement;

        public string strMessage;

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }

        public string GetCount(string readers)
        {
            return null!;
        }

        /// <summary>
        /// Takes the same readers string as GetCount.
        /// </summary>
        public string GetNew(string readers)
        {
            return null!;
        }

        public string GetUserNames(string userIds)
        {
            return null!;
        }

        public string GetDeptNames(string deptIds)
        {
            return null!;
        }

        public string DisplayAttachment(string attachmentId)
        {
            return null!;
        }
    }
}
