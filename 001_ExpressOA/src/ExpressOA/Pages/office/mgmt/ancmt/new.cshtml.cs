using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// The class-level antiforgery attribute makes every post to this page carry a valid token.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
        }

        /// <summary>
        /// ToId and ToUser are bound from the form on post only; neither is set from the query
        /// string.
        /// </summary>
        [BindProperty]
        public string? ToId { get; set; }
        [BindProperty]
        public string? ToUser { get; set; }
        /// <summary>
        /// New announcements default to important unless the form posts false.
        /// </summary>
        [BindProperty]
        public bool isImportant { get; set; } = true;
        [BindProperty]
        public string? strSubject { get; set; }
        [BindProperty]
        public string strBeginDate { get; set; } 
        [BindProperty]
        public string strEndDate { get; set; } 
        [BindProperty]
        public string? strAnnouncementContent { get; set; }
        /// <summary>
        /// Bound from the posted form alongside the other fields.
        /// </summary>
        [BindProperty]
        public string? strTempGuid { get; set; }

        private string? strUserId, strUserName;
        private bool isValid;
        private string? strFilePath;
        private string? strSaveFileName;
        private string? strMyPhotoPath;
        private string? strDeleteFile;
        private string? strDeptId;

        /// <summary>
        /// Holds a file size limit in bytes for the page to show; strAttachMaxSize is the text form
        /// of it.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage;
        /// <summary>
        /// Kept as the string "false" rather than a bool, so the page can write it out as it
        /// stands.
        /// </summary>
        public string strStorageError = "false";

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }
    }
}
