/*
 * Mobile version of the desktop fixup_forward page, and the largest of these models. GET and POST
 * forward through MobileFlowPage.Run to a new desktop fixup_forwardModel, with a lambda that picks
 * OnGet or OnPost. Request data enters only through the [BindProperty] properties: run_id and
 * prcs_to on both verbs, and the rest only on POST. Several bool properties start as true, so a
 * form that omits them keeps true rather than false. The private department helpers take a
 * department id, and ChildDepartment receives its builder by ref.
 */
using ZalvaDex.Base;
using ZalvaDex.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text;

namespace ZalvaDex.Pages.mobile.web.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_forwardModel : PageModel
    {
        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        /// <summary>
        /// prcs_to is bound as a string on GET and POST, and a missing value leaves null, not an
        /// empty string.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { set; get; }
        /// <summary>
        /// Bound under its own name strRealPrcsTo, and only on POST.
        /// </summary>
        [BindProperty]
        public string strRealPrcsTo { set; get; }

        string prcsToValue = "";
        string realPrcsToValue = "";
        public string strRunName;
        /// <summary>
        /// intPrcsTo starts at 0 and, being a public field, is not filled by model binding.
        /// </summary>
        public int intPrcsTo = 0;
        public DataView dvwPassed;
        public int intUserFilter;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public string strCurrentUserName;
        public string strSelectFlowPrcs;
        public string strPrcsMessage;

        [BindProperty]
        public List<SelectListItem> listFlowPrcs { get; set; }
        private List<SelectListItem> flowPrcsItems;

        private bool isPrcsSelected;

        /// <summary>
        /// Initialized to true, so a POST that does not carry isFirstGetDoIt keeps it true, and GET
        /// never overwrites it.
        /// </summary>
        [BindProperty]
        public bool isFirstGetDoIt { get; set; } = true;

        string toUserValue = "";

        [BindProperty]
        public string strToUserId { get; set; }

        [BindProperty]
        public string strHostUserId { get; set; }
        string hostUserValue = "";

        [BindProperty]
        public List<SelectListItem> listHostUserId { get; set; }
        private List<SelectListItem> hostUserItems;

        #region 办理会签人
        [BindProperty]
        public string strPrcsUserId { set; get; }

        [BindProperty]
        public string strPrcsUserName { set; get; }

        string prcsUserIdValue = "";
        string prcsUserNameValue = "";
        #endregion

        public int intAutoType;
        public bool isUserVisible;

        /// <summary>
        /// The same rule as isFirstGetDoIt applies here: the value stays true unless a posted value
        /// says otherwise, and these three bind only on POST.
        /// </summary>
        [BindProperty]
        public bool isNotification { set; get; } = true;
        public bool isNotificationVisible;

        [BindProperty]
        public bool isWorkflowNoticeCreateUser { get; set; } = true;

        [BindProperty]
        public bool isWorkflowNoticeAllUser { get; set; } = true;

        public string strLitButton;

        bool hasPrcsUser;
        bool hasHostUser;

        public int intUserLock;
        public bool isTopDefault = false;

        bool isTopFlow;
        string topValue;

        public string strScript;
        public string strMenu;
        public string strMessage { get; set; }

        public string strUserPrompt;
        StringBuilder sbDept;
        public string strDeptText;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_forwardModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.fixup_forwardModel(null), page => page.OnPost());
        }
        #region 下级部门
        /// <summary>
        /// Because sbDept is passed by ref, the method may replace the caller's builder as well as
        /// append to it.
        /// </summary>
        private void ChildDepartment(ref StringBuilder sbDept,int deptId)
        {

        }
        #endregion

        #region 返回此部门的用户姓名
        private string GetUserNames(int deptId)
        {
            string getUserNames="";
 
            return getUserNames;
        }
        #endregion

    }

}
