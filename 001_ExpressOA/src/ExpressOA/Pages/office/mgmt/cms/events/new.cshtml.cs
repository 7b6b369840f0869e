using ZalvaDex.Unrestricted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Web;

using Models = ZalvaDex.Models;

namespace ZalvaDex.Pages.office.mgmt.cms.events
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strPostContent { get; set; }

        [BindProperty]
        public bool isPublished { get; set; } = true;

        [BindProperty]
        public bool isAllowComment { get; set; } = true;

        [BindProperty]
        public string strTempGuid { get; set; }

        private string strAttachment = "";

        private string strSessionKey = "";
        private string strIsPublished = "";

        private string strReplyCheck = "";

        private bool isUploadDone = false;

        private bool hasUploadFile = false;

        private string strUploadFileName = "";

        public long intMaxFileSize = 0;
        public string strAttachMaxSize = "";

        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";

        public void OnGet()
        {

        }

        public void OnPost()
        {
        }
    }
}
