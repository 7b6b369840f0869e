/*
 * Looks up the department named by dept_id and, when it exists, loads its name and the users
 * assigned to it and counts them for the page. When no department row is found, only a localized
 * message is set.
 */
using System.Data;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.user
{
    [Authorize]
    public class deptModel : PageModel
    {
        private readonly IStringLocalizer<deptModel> _stringLocalizer;
        
        /// <summary>
        /// Bound from the request as dept_id on GET as well as POST; keeps its default of 0 when
        /// the request does not carry it.
        /// </summary>
        [BindProperty(Name = "dept_id", SupportsGet = true)]
        public int intDeptId { get; set; } = 0;
        
        int intPageSize;
        public int listWidth;
        public int TotalItems;
        
        public DataTable dtbUsers;
        
        public string strDeptName;
        public string strMessage;
        
        public deptModel(IStringLocalizer<deptModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            DataTable dtbDept = DepartmentDao.SelectByDeptId(intDeptId);
            // Returning early leaves strDeptName and dtbUsers null and TotalItems at 0.
            if (dtbDept.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["部门不存在"];
                return;
            }
            strDeptName = Convert.ToString(dtbDept.Rows[0]["dept_name"]);
            dtbUsers = UserDao.SelectByDeptId(intDeptId);
            // This is the number of user rows returned for the department, with no paging applied.
            TotalItems = dtbUsers.Rows.Count;
        }
    }
}
