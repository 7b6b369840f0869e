/*
 * Shows and saves one user's account settings. OnGet reads the user row, copies its columns into
 * bound properties, builds the indented department list and the role list, and works out the
 * management scope and the display names for its ids. OnPost reads the stored row again so that
 * fields missing from the form keep their values, saves the update, applies the chosen scope, and
 * then calls OnGet so the page shows what was stored. A separate handler clears the secure mobile
 * and answers with JSON.
 */
using System.Collections.Generic;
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
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        
        /// <summary>
        /// Bound as user_id on GET and POST, so every handler identifies the user by this value.
        /// </summary>
        [BindProperty(Name = "user_id", SupportsGet = true)]
        public string strUserId { get; set; } = null!;
        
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
        public string strManagedDepartmentNames { get; set; } = null!;
        [BindProperty]
        public string strManagedUsers { get; set; } = null!;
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
        
        public string strSecureMobile { get; set; } = null!;
        private bool isSecureMobileEnable;
        
        [BindProperty]
        public bool isDisabled { get; set; } = true;
        
        [BindProperty]
        public string strEmailCapacity { get; set; } = null!;
        [BindProperty]
        public string strBindIp { get; set; } = null!;
        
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
            DataTable dtbUser = UserDao.SelectByUserId(strUserId);
            if (dtbUser.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["用户不存在"];
                return;
            }
            DataRow dr = dtbUser.Rows[0];
            strUserName = Convert.ToString(dr["user_name"]);
            intDeptId = Convert.ToInt32(dr["dept_id"]);
            strUserPriv = Convert.ToString(dr["role_id"]);
            strPosition = Convert.ToString(dr["position"]);
            strSex = Convert.ToString(dr["sex"]);
            strMobile = Convert.ToString(dr["mobile"]);
            strUserNo = Convert.ToString(dr["user_no"]);
            strSecureMobile = Convert.ToString(dr["secure_mobile"]);
            // This replaces the default of true with the stored flag.
            isDisabled = Convert.ToBoolean(dr["disabled"]);
            strEmailCapacity = Convert.ToString(dr["email_capacity"]);
            strBindIp = Convert.ToString(dr["bind_ip"]);

            // ChildDepartment only appends, so the list has to be new before the walk starts at
            // the root id 0.
            listDeptId = new List<SelectListItem>();
            ChildDepartment(0, "");
            // Each role becomes an option that is selected when its role_id text equals
            // strUserPriv, so strUserPriv has to be loaded before this line.
            listUserPriv = UserRoleDao.SelectAll().AsEnumerable().Select(r => new SelectListItem(Convert.ToString(r["role_name"]), Convert.ToString(r["role_id"]), Convert.ToString(r["role_id"]) == strUserPriv)).ToList();

            // 管理范围：all 全部，department 指定部门，user 指定人员
            UserManagementScopeData scope = UserManagementScopeDao.Get(strUserId);
            // A null scope or AllDepartments gives "all"; otherwise a non-empty ScopeDepartments
            // gives "department", and anything else gives "user". For example, a scope with
            // ScopeDepartments "" and ScopeUsers "u1 u2" gives "user".
            strManagementScopeType = scope == null || scope.ScopeType == ManagementScopeType.AllDepartments ? "all" : !string.IsNullOrEmpty(scope.ScopeDepartments) ? "department" : "user";
            strManagedDepartments = scope?.ScopeDepartments;
            strManagedUsers = scope?.ScopeUsers;
            // Department ids are separated by commas and converted to int before lookup, while
            // user ids are separated by spaces and looked up as text.
            strManagedDepartmentNames = Names(strManagedDepartments, ',', id => DepartmentDao.SelectByDeptId(id.ToInt32()), "dept_name");
            strManagedUserNames = Names(strManagedUsers, ' ', UserDao.SelectByUserId, "user_name");
        }

        public void OnPost()
        {
            DataTable dtbUser = UserDao.SelectByUserId(strUserId);
            if (dtbUser.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["用户不存在"];
                return;
            }
            // 表单没有的字段沿用原值
            DataRow dr = dtbUser.Rows[0];
            // Posted values replace the name, number, role, department, position, disabled flag,
            // bound IP, mailbox capacity, sex and mobile. The hidden-mobile flag, tel_dept, email,
            // birthday and remark are taken from the row just read.
            UserDao.Update(new UserData
            {
                UserId = strUserId, UserName = strUserName, UserNo = strUserNo, RoleId = strUserPriv.ToInt32(), DeptId = intDeptId, Position = strPosition,
                Disabled = isDisabled, BindIp = strBindIp, EmailCapacity = strEmailCapacity.ToInt32(), Sex = strSex.ToInt32(), Mobile = strMobile,
                IsHideMobile = Convert.ToBoolean(dr["is_hide_mobile"]), TelDept = dr["tel_dept"] as string, Email = dr["email"] as string,
                Birthday = dr["birthday"] as DateTime?, Remark = dr["remark"] as string
            });
            // A missing or unrecognised scope type matches no case, so the stored scope is left as
            // it was.
            switch (strManagementScopeType)
            {
                case "all":
                    Context.DBData.RevokeAllUserManagementScopeForUser(strUserId);
                    break;
                case "department":
                    Context.DBData.AppendOrRevokeUserManagementScopeForUserDepartment(strUserId, strManagedDepartments);
                    break;
                case "user":
                    Context.DBData.AppendOrRevokeUserManagementScopeForUser(strUserId, strManagedUsers);
                    break;
            }
            // Reloading replaces the posted values with the stored ones and rebuilds the lists.
            // The success message is set afterwards so that it is the one shown.
            OnGet();
            strMessage = _stringLocalizer["ModifySuccessfully"];
        }

        /// <summary>
        /// 编号列表换成名称列表（逗号分隔）
        /// </summary>
        private static string Names(string strIds, char chrSeparator, Func<string, DataTable> select, string strColumn)
        {
            // Empty pieces are dropped, ids with no matching row are skipped, and the names that
            // remain are joined with commas whatever the input separator. For example, "3,,7" with
            // a department 7 that has no row gives just the name of department 3. A null list
            // gives "".
            return string.Join(",", (strIds ?? "").Split(chrSeparator, StringSplitOptions.RemoveEmptyEntries).Select(select)
                .Where(dtb => dtb != null && dtb.Rows.Count > 0).Select(dtb => Convert.ToString(dtb.Rows[0][strColumn])));
        }
        
        private void ChildDepartment(int deptId, string strTemp)
        {
            foreach (DataRow dr in DepartmentDao.SelectChildAll(deptId).Rows)
            {
                listDeptId.Add(new SelectListItem(strTemp + dr["dept_name"], Convert.ToString(dr["dept_id"]), Convert.ToInt32(dr["dept_id"]) == intDeptId));
                ChildDepartment(Convert.ToInt32(dr["dept_id"]), strTemp + "　");
            }
        }
        
        /// <summary>
        /// Razor Pages runs this for a POST with handler=ClearSecureMobile, and anti-forgery
        /// validation applies. It replies with result true and an empty message.
        /// </summary>
        public ActionResult OnPostClearSecureMobileAsync()
        {
            UserDao.ClearSecureMobile(strUserId);
            return new JsonResult(new { result = true, message = "" });
        }
    }
}
