using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Read-only view of who has and has not read one announcement, grouped by department.
    /// </summary>
    [Authorize]
    public class readerModel : PageModel
    {
        private readonly IStringLocalizer<readerModel> _stringLocalizer;

        public readerModel(IStringLocalizer<readerModel> stringLocalizer)
        {
        }

        private long intId;

        /// <summary>
        /// Bound from "id" in the query string, as on the read page.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        public string strTitle;
        public string strSubject;
        public string strUserName;
        public string strSendTime;

        private string strClassName;
        public System.Text.StringBuilder sbDeptList;

        private string reader;
        protected string? strTemp;

        /// <summary>
        /// Read, unread and total counts are separate fields.
        /// </summary>
        public int intReadNum;
        public int intUnReadNum;
        public int intTotalNum;
        public string strDeptList;
        public string strMessage;

        public void OnGet()
        {
        }

        /// <summary>
        /// The strTemp parameter hides the protected field of the same name inside this method.
        /// </summary>
        private void childDepartment(int deptId, string strTemp)
        {
        }
    }
}
