using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using ExpressOA.Base;
using ExpressOA.Base.Utils;
using ExpressOA.Base.Contrib.CommFlow;
using ExpressOA.Base.Lib;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// Unlike the forward pages, this page has no anti-forgery attribute and handles GET only.
    /// </summary>
    [Authorize]
    public class fixup_user_selectModel : PageModel
    {
        private readonly IStringLocalizer<fixup_user_selectModel> _stringLocalizer;

        public fixup_user_selectModel(IStringLocalizer<fixup_user_selectModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Bound as an int. A "prcs_to" value that is not numeric fails model binding and leaves
        /// this at 0.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public int intPrcsTo { get; set; }


        private long longFlowId = 0;
        private int intPriv = 0;

        /// <summary>
        /// Departments and users for the handler picker. The view reads these directly.
        /// </summary>
        public DataView dvwDept;
        public DataView dvwUser;

        public int intCurrentDeptId = 0;

        public string strUserList = "";
        public string strTitle = "";

        private string strUserId = "";

        public string strMessage { get; set; }

        public void OnGet()
        {
            
        }
    }
}
