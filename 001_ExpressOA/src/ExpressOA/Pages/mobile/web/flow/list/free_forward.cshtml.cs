/*
 * Mobile version of the desktop free_forward page. GET and POST pass three things to
 * MobileFlowPage.Run: this page, a new desktop free_forwardModel built with a null localizer, and
 * a lambda naming the desktop handler. run_id binds on both verbs and ToId only on POST, while the
 * remaining public fields take no request data. Two private helpers work from a department id.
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
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;

        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { set; get; }
        long runId;

        /// <summary>
        /// Null on GET, and also null on POST when the form sends no ToId.
        /// </summary>
        [BindProperty]
        public string ToId { set; get; }

        string toIdValue;
        public string strRunName;
        public DataView dvwPassed;
        public string strCurrentPrcsId;
        public string strCurrentUserName;
        public string strNextPrcsId;
        public string strMenu;
        public string strMessage;
        StringBuilder sbDept;
        public string strDeptText;
        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public void OnGet()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_forwardModel(null), page => page.OnGet());
        }

        public void OnPost()
        {
            // 与桌面页面相同的办理
            ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.free_forwardModel(null), page => page.OnPost());
        }
        #region 下级部门
        /// <summary>
        /// Passing the builder by ref lets the method swap in a different StringBuilder for the
        /// caller, and the parameter shadows the sbDept field.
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
