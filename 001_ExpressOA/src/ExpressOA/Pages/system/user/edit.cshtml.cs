using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.user
{
    /// <summary>
    /// Only authenticated users can reach this page, and posted handlers must carry a valid
    /// antiforgery token.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        
        /// <summary>
        /// Binds on GET as well, under the "user_id" key, so the user being edited is named in the
        /// query string.
        /// </summary>
        [BindProperty(Name = "user_id", SupportsGet = true)]
        public string strUserId { get; set; } = null!;
        
        /// <summary>
        /// The other [BindProperty] members bind only on POST, so a GET leaves them at their
        /// initial values.
        /// </summary>
        [BindProperty]
        public string strUserName { get; set; } = null!;
        [BindProperty]
        public int intDeptId { get; set; } = 0;
        [BindProperty]
        public List<SelectListItem> listDeptId { get; set; } = null!;
        private string strDeptName;
        private string strDeptPath;
        private int intParentDeptId;
        
        [BindProperty]
        public string strUserPriv { get; set; } = null!;
        [BindProperty]
        public List<SelectListItem> listUserPriv { get; set; } = null!;
        
        [BindProperty]
        public string strPosition { get; set; } = null!;
        [BindProperty]
        public string strManagementScopeType { get; set; } = null!;
        [BindProperty]
        public string strManagedDepartments { get; set; } = null!;
        /// <summary>
        /// Not bound, so a posted value never reaches it; it has to be filled on the server before
        /// rendering.
        /// </summary>
        public string strManagedDepartmentNames { get; set; } = null!;
        [BindProperty]
        public string strManagedUsers { get; set; } = null!;
        /// <summary>
        /// Not bound, for the same reason as strManagedDepartmentNames.
        /// </summary>
        public string strManagedUserNames { get; set; } = null!;

        private List<SelectListItem> listManagementScopeType;
        private string strManagementScopeName;
        
        [BindProperty]
        public string strSex { get; set; } = null!;
        [BindProperty]
        public string strMobile { get; set; } = null!;
        [BindProperty]
        public string strUserNo { get; set; } = null!;

        private List<SelectListItem> listSex;
        private string strBirthday;
        private string strTelephone;
        private string strEmail;
        private string strAddress;
        private string strPostPriv;
        private string strIsLunar;
        private string strNotViewAllDiary;
        private string strNotLogin;
        private string strUid;
        private string strRemark;
        
        /// <summary>
        /// Not bound, so a submitted form cannot set it.
        /// </summary>
        public string strSecureMobile { get; set; } = null!;
        private bool isSecureMobileEnable;
        
        /// <summary>
        /// Starts as true, so a POST that sends no value for it leaves it true.
        /// </summary>
        [BindProperty]
        public bool isDisabled { get; set; } = true;
        
        [BindProperty]
        public string strEmailCapacity { get; set; } = null!;
        [BindProperty]
        public string strBindIp { get; set; } = null!;
        
        /// <summary>
        /// Not bound, so posted form data cannot replace it.
        /// </summary>
        private string strOldUserPriv;
        private string strOldDeptId;
        
        public int listWidth;
        protected string strTemp;
        public string strTopMessage;
        public string strMessage;
        
        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }
        
        private void ChildDepartment(int deptId, string strTemp)
        {
        }
        
        /// <summary>
        /// A named handler, reached by a POST with handler=ClearSecureMobile. Like every post on
        /// this page, it needs the antiforgery token.
        /// </summary>
        public ActionResult OnPostClearSecureMobileAsync()
        {
            return null;
        }
    }
}
