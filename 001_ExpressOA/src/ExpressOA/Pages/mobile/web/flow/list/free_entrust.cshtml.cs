/*
 * Mobile version of the desktop free_entrust page. GET and POST forward through MobileFlowPage.Run
 * to a new desktop free_entrustModel, with a lambda that selects its handler. run_id binds on both
 * verbs, and ToId only from posted forms. Two private department helpers take a department id, the
 * first together with a StringBuilder passed by ref.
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
    public class free_entrustModel : PageModel
    {
        private readonly IStringLocalizer<free_entrustModel> _stringLocalizer;

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        /// <summary>
        /// ToId has no SupportsGet, so a GET request leaves it null.
        /// </summary>
        [BindProperty]
        public string ToId { set; get; }
        string toIdValue;

		public string strRunName;
		public DataView dvwPassed;
		public string strCurrentPrcsId;
		public string strMenu;
		public string strMessage;
		 StringBuilder sbDept;
		public string strDeptText;
        public free_entrustModel(IStringLocalizer<free_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_entrustModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_entrustModel(null), page => page.OnPost());
        }
        #region 下级部门
        /// <summary>
        /// The ref parameter lets this method replace the caller's StringBuilder, not only change
        /// its contents, and inside the method the parameter name hides the sbDept field.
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
