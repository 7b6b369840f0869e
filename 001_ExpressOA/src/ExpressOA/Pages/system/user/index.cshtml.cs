/*
 * Lists users matching the search form. GET and POST both run Search; POST also sets isPost.
 * Search rebuilds the department and role drop-downs and turns the form values into a DataView row
 * filter appended to "1 = 1". It then filters and sorts the full user table in memory and copies
 * the matching rows into dtbUsers along with their count.
 */
using System.Collections.Generic;
using System.Data;
using Brasator.FlowCore.Data;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.user
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        
        [BindProperty]
        public string strUserId { get; set; } = null!;
        
        [BindProperty]
        public string strUserName { get; set; } = null!;
        private string strUserNameFilter;
        
        [BindProperty]
        public string strMobile { get; set; } = null!;
        private string strMobileFilter;
        
        [BindProperty]
        public string strSecureMobile { get; set; } = null!;
        private string strSecureMobileFilter;
        
        [BindProperty]
        public string strDeptId { get; set; } = null!;
        private string strDeptIdFilter;
        
        [BindProperty]
        public List<SelectListItem> listDeptId { get; set; } = null!;

        [BindProperty]
        public string strUserPriv { get; set; } = null!;
        [BindProperty]
        public List<SelectListItem> listUserPriv { get; set; } = null!;
        private string strUserPrivFilter;
        private List<SelectListItem> listUserPrivOptions;
        private string strDisabledFilter;
        
        private List<SelectListItem> listDisabled;
        private string strOrderBy;

        [BindProperty]
        public string strDisabled { get; set; } = null!;

        protected string strTemp;
        public int listWidth;
        public bool isPost;
        public long TotalItems;

        public DataTable dtbUsers;
        public string strMessage;
        public bool isSecureMobileEnable;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            Search();
        }

        public void OnPost()
        {
            // Set before Search so the page can tell that it is showing the result of a submitted
            // form.
            isPost = true;
            Search();
        }

        /// <summary>
        /// 按表单条件筛选在职人员（条件为空则全部）
        /// </summary>
        private void Search()
        {
            listDeptId = new List<SelectListItem>();
            ChildDepartment(0, "");
            // An option is selected when its role_id text equals the posted strUserPriv, so the
            // chosen role stays selected after a search.
            listUserPriv = UserRoleDao.SelectAll().AsEnumerable().Select(r => new SelectListItem(Convert.ToString(r["role_name"]), Convert.ToString(r["role_id"]), Convert.ToString(r["role_id"]) == strUserPriv)).ToList();

            // Every clause is appended directly after "1 = 1". The department, role and disabled
            // clauses below either start with " AND " or are empty to fit that pattern.
            strUserNameFilter = RowFilter.Like("user_id", strUserId) + RowFilter.Like("user_name", strUserName);
            strMobileFilter = RowFilter.Like("mobile", strMobile);
            strSecureMobileFilter = RowFilter.Like("secure_mobile", strSecureMobile);
            // The department filter applies only when ToInt32 gives a value above 0. For example,
            // "5" gives " AND dept_id = 5", while an empty value or "0" gives no clause, so all
            // departments are included.
            strDeptIdFilter = strDeptId.ToInt32() > 0 ? " AND dept_id = " + strDeptId.ToInt32() : "";
            strUserPrivFilter = strUserPriv.ToInt32() > 0 ? " AND role_id = " + strUserPriv.ToInt32() : "";
            // "1" keeps only disabled users, "0" keeps only enabled users, and any other value
            // keeps both.
            strDisabledFilter = strDisabled == "1" ? " AND disabled = true" : strDisabled == "0" ? " AND disabled = false" : "";
            strOrderBy = "dept_id, user_no, id";
            // "1 = 1" keeps the expression valid when every clause is empty. ToTable copies only
            // the current rows that pass the filter, in the order given by strOrderBy.
            dtbUsers = new DataView(UserDao.SelectAll(), "1 = 1" + strUserNameFilter + strMobileFilter + strSecureMobileFilter + strDeptIdFilter + strUserPrivFilter + strDisabledFilter,
                strOrderBy, DataViewRowState.CurrentRows).ToTable();
            TotalItems = dtbUsers.Rows.Count;
        }

        /// <summary>
        /// Same depth-first walk as in the edit page, except that the selected option is chosen by
        /// comparing the id text with the posted strDeptId.
        /// </summary>
        private void ChildDepartment(int DeptId, string strTemp)
        {
            foreach (DataRow dr in DepartmentDao.SelectChildAll(DeptId).Rows)
            {
                listDeptId.Add(new SelectListItem(strTemp + dr["dept_name"], Convert.ToString(dr["dept_id"]), Convert.ToString(dr["dept_id"]) == strDeptId));
                ChildDepartment(Convert.ToInt32(dr["dept_id"]), strTemp + "　");
            }
        }
    }
}
