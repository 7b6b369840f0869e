using ExpressOA.Base;
using ExpressOA.Base.Contrib.Attachment;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Data;
using ExpressOA.DBUtility;
using ExpressOA.Base.Utils;
using System.Text.Encodings.Web;
using ExpressOA.Base.Contrib.CommFlow;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// The anti-forgery check applies to unsafe methods only, so the POST handler needs the token
    /// but GET requests do not.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_forwardModel : PageModel
    {
        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from "run_id" on both GET and POST, so the query string alone identifies the run
        /// when the page is first opened.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Kept as a string here. The user-select page binds the same "prcs_to" key as an int.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { get; set; }

        private long longFlowId = 0;
        private string strAutoName = "";
        private string strAutoId = "";

        /// <summary>
        /// Plain BindProperty binds on POST only. On GET this value stays null.
        /// </summary>
        [BindProperty]
        public string strRealPrcsTo { get; set; }

        public string strRunName = "";
        public string strCurrentPrcsId = "";
        public string strCurrentPrcsName = "";
        public string strCurrentUserName = "";
        public string strSelectFlowPrcs = "";

        public int intPrcsTo = 0;

        /// <summary>
        /// The list is bound on POST so the step choices posted back with the form are available
        /// again without rebuilding them.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listFlowPrcs { get; set; }
        /// <summary>
        /// Starts as true and is posted back with the form, which lets the page tell a first POST
        /// from a later one.
        /// </summary>
        [BindProperty]
        public bool isFirstGetDoIt { get; set; } = true;

        public int intUserFilter = 0;
        private bool isSmsExist = false;
        private bool isNotifyExist = false;

        private bool isIE = false;

        public int intAutoType = 0;

        private List<SelectListItem> listPrcsItems;
        private List<SelectListItem> listUserItems;

        private string selPrcsUserName = "";
        private string selPrcsUserId = "";
        [BindProperty]
        public string strToUserId { get; set; }
        [BindProperty]
        public string strHostUserId { get; set; }
        [BindProperty]
        public List<SelectListItem> listHostUserId { get; set; }
        [BindProperty]
        public string strPrcsUserId { get; set; }
        [BindProperty]
        public string strPrcsUserName { get; set; }

        private string strTips = "";
        private string strMsgType = "";

        public int intUserLock = 0;

        private bool isSendMessage = false;
        private string strUserId = "";

        /// <summary>
        /// These notification flags default to true. A POST that omits them leaves them true,
        /// because only posted fields overwrite the defaults.
        /// </summary>
        [BindProperty]
        public bool isNotification { get; set; } = true;
        [BindProperty]
        public bool isWorkflowNoticeCreateUser { get; set; } = true;
        [BindProperty]
        public bool isWorkflowNoticeAllUser { get; set; } = true;
        public bool isTopDefault = false;

        /// <summary>
        /// Steps the run has already passed, shown on the page.
        /// </summary>
        public DataView dvwPassed;

        public string strPrcsMessage = "";

        public string strUserPrompt;
        public bool isUserVisible;
        public bool isNotificationVisible;
        public string strLitButton;
        public string strScript;

        public string strMessage { get; set; }

        public void OnGet()
        {

        }


        public void OnPost()
        {
            
        }
    }
}
