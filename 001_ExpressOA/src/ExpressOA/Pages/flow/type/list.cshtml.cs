/*
 * Lists the flow types of one flow sort, along with helpers the page calls for each row. OnGet
 * loads the types and the sort name, falls back to a localized unclassified label when the sort
 * row is missing, and sets a message when the list is empty. The helpers query the database
 * directly. FlowNums counts the runs of a flow. GetNewUserDeptPriv turns stored user and
 * department id lists into display names, using GetUserNames for users and PrentDeptName for each
 * department path.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Data;
using Dapper;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_listModel : PageModel
    {
        private readonly IStringLocalizer<type_listModel> _stringLocalizer;


        #region OnGet
        [BindProperty(Name = "sort_id", SupportsGet = true)]
        public int intSortId { set; get; }


        public long TotalItems;
        public DataTable dtbFlowType;
        public string strSortName;
        public string strMessage;

       

       

        

        public void OnGet()
        {
            dtbFlowType = Brasator.FlowCore.FlowTypeDao.SelectAllByFlowSort(intSortId);
            // The row count is both the total shown on the page and the test for the empty-list
            // message.
            TotalItems = dtbFlowType.Rows.Count;
            DataTable dtbSort = Brasator.FlowCore.FlowSortDao.SelectBySortId(intSortId);
            strSortName = dtbSort.Rows.Count > 0 ? dtbSort.Rows[0]["sort_name"].ToString() : _stringLocalizer["flow.edit.type.noclassified"];
            if (TotalItems == 0)
            {
                strMessage = _stringLocalizer["没有找到符合条件的记录"];
            }
        }
        #endregion

        #region 公共函数

        /// <summary>
        /// Runs one count query on each call, so a page that calls it for each of N rows issues N
        /// queries.
        /// </summary>
        public string FlowNums(int flowId) => Convert.ToString(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT count(*) FROM org_flow_run WHERE flow_id = @0", flowId));

        public string GetNewUserDeptPriv(string strNewUser, string strNewDept)
        {
            // 可以新建的人员与部门（部门带上级路径；部门 0 为全体）
            List<string> listName = new List<string>();
            // GetUserNames runs its query twice here, once for this check and once for the value
            // that is added.
            if (!string.IsNullOrEmpty(GetUserNames(strNewUser)))
            {
                listName.Add(GetUserNames(strNewUser));
            }
            DataTable dtbDepartment = Brasator.FlowCore.Data.DepartmentDao.SelectAll();
            // A null list becomes empty and blank entries are dropped. An id that is neither 0 nor
            // a number, or that matches no department, produces no name and is skipped.
            foreach (string strDeptId in (strNewDept ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string strDeptName = "";
                if (strDeptId == "0")
                {
                    strDeptName = _stringLocalizer["全体部门"];
                }
                else if (int.TryParse(strDeptId, out int intDeptId))
                {
                    PrentDeptName(intDeptId, ref strDeptName, dtbDepartment);
                }
                if (strDeptName != "")
                {
                    listName.Add(strDeptName);
                }
            }
            return string.Join(",", listName);
        }

        public string GetUserNames(string userIds)
        {
            // Outer commas are trimmed and then added back around the list so that each id is
            // matched whole. For example, "3,7" becomes ",3,7,", which contains ",3," but not
            // ",37,". Names come back comma-joined in id order, and an id that is repeated still
            // lists its user once.
            return Convert.ToString(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT string_agg(user_name, ',' ORDER BY id) FROM org_user WHERE instr(',' || @0 || ',', ',' || id || ',') > 0", (userIds ?? "").Trim(',')));
        }

        //递归--取部门名称
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
            DataRow dtrDept = dtbDepartment.AsEnumerable().FirstOrDefault(row => Convert.ToInt32(row["dept_id"]) == deptId);
            if (dtrDept != null)
            {
                // Each step puts the current department in front. For dept 5 named East under dept
                // 2 named Sales, the result is "Sales / East". The recursion stops at the first
                // parent id that has no row.
                deptName = deptName == "" ? dtrDept["dept_name"].ToString() : dtrDept["dept_name"] + " / " + deptName;
                PrentDeptName(Convert.ToInt32(dtrDept["parent_dept"]), ref deptName, dtbDepartment);
            }
        }

        #endregion

        public type_listModel(Microsoft.Extensions.Localization.IStringLocalizer<type_listModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
