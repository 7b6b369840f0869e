/*
 * Handles creating a user. GET prepares the form: when the department table is empty it seeds a
 * default department and a SecureLevel setting, when user_priv is empty it seeds an administrator
 * role, and then it fills the department and role drop-downs. POST first runs OnPostCheck, which
 * validates the bound fields and also writes the user's management scope records; only when it
 * returns empty text is the user inserted with a hashed password. POST then resolves the managed
 * department and user ids to names and rewrites the scope fields and button markup for the page
 * shown after saving. By Razor Pages naming, OnPostCheck can also be called on its own as the
 * Check handler.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using ExpressOA.Code;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;

namespace ExpressOA.Pages.system.user
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public int listWidth = 0;
        protected string strTemp = "";
        public string strTopMessage = "";
        /// <summary>
        /// Holds the first validation message from OnPostCheck, or stays empty after a successful
        /// save.
        /// </summary>
        public string strMessage = "";

        [BindProperty]
        public string strUserId { get; set; }

        [BindProperty]
        public string strUserName { get; set; }

        [BindProperty]
        public string strDeptId { get; set; }

        /// <summary>
        /// Rebuilt on each GET by ChildDepartment as a flat list that walks the department tree.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listDeptId { get; set; }

        [BindProperty]
        public string strUserPriv { get; set; }

        [BindProperty]
        public List<SelectListItem> listUserPriv { get; set; }

        [BindProperty]
        public string strPosition { get; set; }

        /// <summary>
        /// Expected values are "all", "department" and "user". OnPostCheck reads it to decide which
        /// scope records to write, and OnPost overwrites it with the type it derives for display.
        /// </summary>
        [BindProperty]
        public string strManagementScopeType { get; set; }

        /// <summary>
        /// Comma-separated department ids; OnPost splits them on runs of commas and skips empty
        /// pieces.
        /// </summary>
        [BindProperty]
        public string strManagedDepartments { get; set; }

        public string strManagedDepartmentNames { get; set; }

        /// <summary>
        /// Space-separated user ids; OnPost splits them on runs of spaces.
        /// </summary>
        [BindProperty]
        public string strManagedUsers { get; set; }

        public string strManagedUserNames { get; set; }

        [BindProperty]
        public string strSex { get; set; }

        [BindProperty]
        public string strMobile { get; set; }

        [BindProperty]
        public string strUserNo { get; set; }

        /// <summary>
        /// Hashed before storage with SM3 or SHA-512, as LoginManager decides; a null value is
        /// hashed as an empty string, and the literal "reset_pass" is rejected by OnPostCheck.
        /// </summary>
        [BindProperty]
        public string strPassword { get; set; }

        /// <summary>
        /// "0" skips the mail service check in OnPostCheck; the value is also converted with
        /// ToInt32 when the user is inserted.
        /// </summary>
        [BindProperty]
        public string strEmailCapacity { get; set; }

        [BindProperty]
        public string strBindIp { get; set; }

        public void OnGet()
        {
            string strSql, strTemp;
            int intCount;

            IDataReader dr;

            // The script focuses the user name box and wires the two tabs so that clicking one
            // marks it active and shows its list while hiding the other.
            ViewData["OnLoad"] = "document.getElementById(\"UserName\").focus();\r\ndocument.getElementById(\"PostFlow\").onclick=function(){\r\n  document.getElementById(\"PostFlow\").className=\"TabActiveLeft\";\r\n  document.getElementById(\"ManageScope\").className=\"TabInActiveRight\";\r\n  document.getElementById(\"PostFlowList\").style.display=\"\";\r\n  document.getElementById(\"ManageScopeList\").style.display=\"none\";\r\n}\r\ndocument.getElementById(\"ManageScope\").onclick=function(){\r\n  document.getElementById(\"ManageScope\").className=\"TabActiveRight\";\r\n  document.getElementById(\"PostFlow\").className=\"TabInActiveLeft\";\r\n  document.getElementById(\"PostFlowList\").style.display=\"none\";\r\n  document.getElementById(\"ManageScopeList\").style.display=\"\";\r\n}\r";

            strSql = "SELECT DEPT_ID,DEPT_NAME FROM department ORDER BY DEPT_NO";
            dr = Context.DBData.ReadData(strSql);
            // An empty department table gets one default department flagged no_delete plus a
            // SecureLevel setting, so the drop-down always has at least one entry.
            if (!dr.Read())
            {
                dr.Close();
                intCount = Context.DBData.ExecuteSql("INSERT INTO department(dept_name,no_delete) VALUES('部门名称',true)", "0", "");
                strSql = "";
                // Builds five name,value pairs joined by "|". Index 0 uses a fixed label and
                // indices 1 to 4 use the number followed by a fixed suffix, and each pair repeats
                // the same text as name and value. The leading "|" is cut off below.
                for (int i = 0; i <= 4; i++)
                {
                    if (i == 0)
                        strTemp = "非保密";
                    else
                        strTemp = i + "成";

                    strSql = strSql + "|" + strTemp + "," + strTemp;
                }
                if (strSql.Length > 1)
                    strSql = strSql.Substring(1);

                Context.DBData.ExecuteSql("INSERT INTO Setting(SettingName,SettingValue) VALUES('SecureLevel','" + strSql + "')", "0", "");
            }
            else
                dr.Close();

            strSql = "SELECT USER_PRIV_ID,USER_PRIV_NAME FROM user_priv ORDER BY USER_PRIV DESC";
            dr = Context.DBData.ReadData(strSql);
            // An empty user_priv table gets one default role flagged NO_DELETE.
            if (!dr.Read())
            {
                dr.Close();
                intCount = Context.DBData.ExecuteSql("INSERT INTO user_priv(USER_PRIV_NAME,NO_DELETE) VALUES('系统管理员',true)", "0", "");
            }
            else
                dr.Close();

            // 部门与角色下拉列表
            strDeptId ??= "0";
            // Must start empty before ChildDepartment appends to it; strDeptId was defaulted to
            // "0" just above because ChildDepartment passes it to int.Parse.
            listDeptId = new List<SelectListItem>();
            // Starts at parent id 0 and recurses depth first, so each department is listed
            // directly after its parent.
            ChildDepartment(0, "");
            // The role list comes from UserRoleDao, not from the user_priv table seeded above,
            // with role_name as text and role_id as value.
            listUserPriv = UserRoleDao.SelectAll().AsEnumerable().Select(r => new SelectListItem(Convert.ToString(r["role_name"]), Convert.ToString(r["role_id"]))).ToList();
        }

        public void OnPost()
        {
            string strSql, strTemp;

            // 检查通过后保存新用户
            strMessage = ((ContentResult)OnPostCheck()).Content;
            if (strMessage != "")
                return;
            LoginManager loginManager = HttpContext.RequestServices.GetRequiredService<LoginManager>();
            // The password stored is the SM3 digest when LoginManager enables SM3, otherwise the
            // SHA-512 digest.
            UserDao.Insert(new UserData { UserId = strUserId, UserName = strUserName, DeptId = strDeptId.ToInt32(), RoleId = strUserPriv.ToInt32(), Position = strPosition,
                Sex = strSex.ToInt32(), Mobile = strMobile, UserNo = strUserNo, EmailCapacity = strEmailCapacity.ToInt32(), BindIp = strBindIp,
                Password = loginManager.SM3PasswordEnable ? WebCryptoHash.Sm3Hash(strPassword ?? "") : WebCryptoHash.Sha512Hash(strPassword ?? "") });

            strSql = "";
            strManagedDepartmentNames = "";

            if (!string.IsNullOrEmpty(strManagedDepartments))
            {
                // Makes the same department scope call as OnPostCheck does for the "department"
                // type, here whenever department ids were posted, whatever the scope type.
                Context.DBData.AppendOrRevokeUserManagementScopeForUserDepartment(strUserId, strManagedDepartments);

                // A run of commas counts as one separator, so "3,,5," gives "3", "5" and "", and
                // the empty piece is skipped below.
                var arrDepartment = new Regex("[,]+", RegexOptions.IgnoreCase).Split(strManagedDepartments);
                int intCount;

                for (intCount = 0; intCount < arrDepartment.Length; ++intCount)
                {
                    if (!string.IsNullOrEmpty(arrDepartment[intCount]))
                        strManagedDepartmentNames = strManagedDepartmentNames + "," + Context.DBData.Lookup("DEPT_NAME", "department", "DEPT_ID=" + Context.DBData.QMR(arrDepartment[intCount]));
                }

                if (!string.IsNullOrEmpty(strManagedDepartmentNames)) strManagedDepartmentNames = strManagedDepartmentNames[1..];
            }
            else
            {
                strManagedDepartmentNames = "无";
            }

            if (!string.IsNullOrEmpty(strManagedUsers))
            {
                Context.DBData.AppendOrRevokeUserManagementScopeForUser(strUserId, strManagedUsers);

                var arrUser = new Regex("[ ]+", RegexOptions.IgnoreCase).Split(strManagedUsers);
                int intCount;

                for (intCount = 0; intCount < arrUser.Length; ++intCount)
                {
                    if (string.IsNullOrEmpty(arrUser[intCount]))
                        continue;
                    strSql = "";
                    strSql = "SELECT USER_NAME FROM USER WHERE USER_ID=" + Context.DBData.QMR(arrUser[intCount]);
                    var dr = Context.DBData.ReadData(strSql);
                    // The direct USER query is tried first; only when it finds no row is the
                    // UserDao lookup used.
                    if (dr.Read())
                        strManagedUserNames = strManagedUserNames + "," + dr["USER_NAME"];
                    else if (UserDao.SelectByUserId(arrUser[intCount]) is { Rows.Count: > 0 } dtbUser) // PostgreSQL 中 FROM USER 读不到人员
                        strManagedUserNames = strManagedUserNames + "," + dtbUser.Rows[0]["user_name"];
                    // The reader is closed whether or not a row was found.
                    dr.Close();
                }

                if (!string.IsNullOrEmpty(strManagedUserNames)) strManagedUserNames = strManagedUserNames[1..];
            }
            else
            {
                strManagedUserNames = "无";
            }

            if (!string.IsNullOrEmpty(strUserId))
            {
                // A user with an all-scope record is shown as "all" even when ids were posted;
                // otherwise posted department ids take precedence over posted user ids.
                bool isUserManagementScopeAll = Context.DBData.IsUserManagementScopeAll(strUserId);
                string userManagementScopeType;
                if (isUserManagementScopeAll) userManagementScopeType = "全部";
                else if (!string.IsNullOrEmpty(strManagedDepartments)) userManagementScopeType = "部门";
                else if (!string.IsNullOrEmpty(strManagedUsers)) userManagementScopeType = "指定人员";
                else userManagementScopeType = "无";

                // Maps the internal labels to the form values "all", "department" and "user"; the
                // no-scope case becomes empty and later falls into the default display branch.
                strManagementScopeType = userManagementScopeType switch
                {
                    "全部" => "all",
                    "部门" => "department",
                    "指定人员" => "user",
                    _ => "",
                };
            }
            else
            {
                // 默认情况下，方便下一步另存
                strManagementScopeType = "all";
            }

            // After the switch, each display field holds either the posted ids and resolved names
            // for the chosen type or a fixed label; the default branch shows the same labels as
            // "all".
            string managedDepartmentsForUiDisplay = "";
            string managedDepartmentNamesForUiDisplay = "";
            string managedUsersForUiDisplay = "";
            string managedUserNamesForUiDisplay = "";
            switch (strManagementScopeType)
            {
                case "all":
                    managedDepartmentsForUiDisplay = "";
                    managedDepartmentNamesForUiDisplay = "全部";
                    managedUsersForUiDisplay = "";
                    managedUserNamesForUiDisplay = "全部";
                    break;
                case "department":
                    managedDepartmentsForUiDisplay = strManagedDepartments;
                    managedDepartmentNamesForUiDisplay = strManagedDepartmentNames;
                    managedUsersForUiDisplay = "";
                    managedUserNamesForUiDisplay = "无";
                    break;
                case "user":
                    managedDepartmentsForUiDisplay = "";
                    managedDepartmentNamesForUiDisplay = "无";
                    managedUsersForUiDisplay = strManagedUsers;
                    managedUserNamesForUiDisplay = strManagedUserNames;
                    break;
                default:
                    managedDepartmentsForUiDisplay = "";
                    managedDepartmentNamesForUiDisplay = "全部";
                    managedUsersForUiDisplay = "";
                    managedUserNamesForUiDisplay = "全部";
                    break;
            }

            strManagedDepartments = managedDepartmentsForUiDisplay;
            strManagedDepartmentNames = managedDepartmentNamesForUiDisplay;
            strManagedUsers = managedUsersForUiDisplay;
            strManagedUserNames = managedUserNamesForUiDisplay;

            switch (strSex)
            {
                case "0":
                    strTemp = "checked";
                    break;
                case "1":
                    strTemp = "checked";
                    break;
                default:
                    strTemp = "";
                    break;
            }

            if (!string.IsNullOrEmpty(strUserId))
            {

                if (HttpContext.IsCanDelete())
                    ViewData["btnDelete"] = "<input type=\"submit\" name=\"btnDelete\" value=\"" + _stringLocalizer["删除此用户"] + "\" class=\"BigButton\">\r\n";

                // The back button rebuilds the user list address from four session values, so the
                // list reopens at its earlier start position and filter.
                ViewData["btnCancel"] = "<input type=\"button\" value=\"" + _stringLocalizer["返回列表"] + "\" class=\"BigButton\" onclick=\"location='/system/user/?start=" + HttpContext.Session.GetString("pu0300")
                    + "&start_p=" + HttpContext.Session.GetString("up0300") + "&find_id=" + HttpContext.Session.GetString("fp0300") + "&find_sql=" + HttpContext.Session.GetString("sp0300") + "';\">\r\n";
            }
            else
            {
                ViewData["btnExit"] = _stringLocalizer["显示退出"];
                ViewData["btnCancel"] = "<input type=\"button\" value=\"" + _stringLocalizer["另存为新人员"] + "\" class=\"BigButton\" onclick=\"location='?'; document.f1.UserName.focus(); document.f1.UserName.select();\">\r\n";

                // A posted role of the literal "DEFAULT" is replaced in two lookups: first by the
                // role id of the user row "DEFAULT", then by that role's name.
                if (strUserPriv == "DEFAULT")
                {
                    strUserPriv = Context.DBData.Lookup("user_priv", "user", "user_id='DEFAULT'");
                    strUserPriv = Context.DBData.Lookup("USER_PRIV_NAME", "user_priv", "USER_PRIV_ID=" + Context.DBData.QMR(strUserPriv));
                }
            }
        }

        public ActionResult OnPostCheck()
        {
            string strSql;
            string checkResult;

            // Rejects an empty id or one containing any uppercase letter; "Alice" fails because
            // ToLower gives "alice".
            if (string.IsNullOrEmpty(strUserId) || strUserId != strUserId.ToLower())
            {
                return Content(_stringLocalizer["用户ID需要小写字母"]);
            }

            if (Context.DBData.Counting("USER_ID", "USER", "USER_ID=" + Context.DBData.QMR(strUserId)) > 0)
            {
                return Content(_stringLocalizer["用户ID已经存在"]);
            }

            // The id must also not equal the EMAIL of any existing user.
            if (Context.DBData.Counting("USER_ID", "USER", "EMAIL=" + Context.DBData.QMR(strUserId)) > 0)
            {
                return Content(_stringLocalizer["用户ID已经存在"]);
            }

            if (strPassword == "reset_pass")
            {
                return Content(_stringLocalizer["口令非法"]);
            }

            checkResult = "";
            // The mailbox check returns "-1" when the mail server is not configured, "1" when the
            // domain does not exist and "2" when the mailbox already exists; any other result
            // passes.
            if (strEmailCapacity != "0")
            {
                checkResult = Context.MailService.MailboxCheck(strUserId);
                if (checkResult == "-1")
                {
                    return Content(_stringLocalizer["邮箱服务器没有配置好，现在只能禁用webmail功能"]);
                }
                else if (checkResult == "1")
                {
                    return Content(_stringLocalizer["该域名不存在"]);
                }
                else if (checkResult == "2")
                {
                    return Content(_stringLocalizer["该邮箱已经存在"]);
                }
            }

            // The department must exist and its DEPT_ID must not be null; the reader is closed on
            // every path before the method returns.
            strSql = "SELECT DEPT_ID FROM department WHERE DEPT_ID=" + Context.DBData.QMR(strDeptId);
            var dr = Context.DBData.ReadData(strSql);
            if (dr.Read())
            {
                if (dr.IsDBNull(0))
                {
                    dr.Close();
                    return Content(_stringLocalizer["Value cannot be null"]);
                }
                dr.Close();
            }
            else
            {
                dr.Close();
                return Content(_stringLocalizer["用户所在部门不存在"]);
            }

            if (string.IsNullOrEmpty(strUserPriv))
            {
                return Content(_stringLocalizer["用户权限不存在"]);
            }

            // Scope records are written here, before OnPost inserts the user. "all" revokes every
            // scope record and clears both id lists, "department" and "user" update their own
            // list, and any other value writes nothing.
            switch (strManagementScopeType)
            {
                case "all":
                    Context.DBData.RevokeAllUserManagementScopeForUser(strUserId);
                    strManagedDepartments = "";
                    strManagedUsers = "";
                    break;
                case "department":
                    Context.DBData.AppendOrRevokeUserManagementScopeForUserDepartment(strUserId, strManagedDepartments);
                    break;
                case "user":
                    Context.DBData.AppendOrRevokeUserManagementScopeForUser(strUserId, strManagedUsers);
                    break;
            }

            // Empty content tells OnPost that validation passed.
            return Content("");
        }

        /// <summary>
        /// Appends the children of DeptId in DEPT_NO order, each followed at once by its own
        /// subtree through recursion. The entry whose id equals strDeptId gets a check-mark prefix
        /// and Selected set to true; the others get a blank prefix.
        /// </summary>
        private void ChildDepartment(int DeptId, string strTemp)
        {
            string strSql, strDeptSetName;

            strSql = "SELECT DEPT_ID,DEPT_NAME FROM department WHERE DEPT_PARENT='" + DeptId + "' ORDER BY DEPT_NO";
            var dr = Context.DBData.ReadData(strSql);
            while (dr.Read())
            {
                // Unboxing with (long) requires DEPT_ID to come back as a 64-bit integer; any
                // other boxed type makes the cast throw.
                strTemp = strTemp + (long)dr[0] + ",";
                if ((long)dr[0] == int.Parse(strDeptId))
                    strDeptSetName = "√　" + dr[1] + "\n";
                else
                    strDeptSetName = "　　" + dr[1] + "\n";
                listDeptId.Add(new SelectListItem()
                {
                    Value = dr[0].ToString(),
                    Text = strDeptSetName,
                    Selected = (dr[0].ToString() == strDeptId)
                });
                // The id is narrowed to int for the recursive call on this department's children.
                ChildDepartment((int)(long)dr[0], strTemp);
            }
            dr.Close();
        }
    }
}
