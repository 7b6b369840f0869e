/*
 * Works out which departments a user may manage and returns them as a comma-separated id list. The
 * caller needs both a session id from WebProcess.execute_by_cookie and a userid cookie. The target
 * is the userId query value or, when that is empty, the cookie user. The user's stored scope
 * record picks the rule, and when no record exists it defaults to all departments. The department
 * ids are built from the user's own dept_id or from the department table.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Code.Brasator.Code.Common.WEB;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

/*
 *
 * 사용자 관리 권한 처리를 담당하는 Controller 입니다.
 *
 */
[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/user/scope")]
public class UserManagementScopeController : ControllerBase
{
    /// <summary>
    /// 관리 가능한 하위 부서 목록을 반환 처리
    /// </summary>
    /// <returns>UserManagementScopeResult</returns>
    [HttpGet]
    public UserManagementScopeResult Get(string userId)
    {
        string? memberId = string.Empty;

        string? lang_code = string.Empty;

        // When cookie processing fails, memberId stays empty and the check below returns the
        // no-user result.
        if (new WebProcess().execute_by_cookie(HttpContext.Request.Cookies))
        {
            memberId = WebProcess.postValues["sappSessionId"];
            lang_code = WebProcess.postValues["lang_code"];
        }

        #region BEGIN 개발 테스트 소스코드(데이터만)
        Code.PwPrivacyUtil.DecryptInfos infos = Code.PwPrivacyUtil.GetDecryptInfos();
        string? member_id = string.Empty;

        if (!string.IsNullOrEmpty(HttpContext.Request.Cookies["userid"]) && !string.IsNullOrEmpty(memberId))
        {
            var memberIdCookie = HttpContext.Request.Cookies["userid"];

            member_id = memberIdCookie.ToString();
        }
        else
        {
            // This early result leaves IsUserExist at its default value.
            return new UserManagementScopeResult
            {
                ReturnUserManagementScope = null,
                ErrorMessage = "사용자 정보가 없습니다.",
                ReturnCode = "002"
            };
        }
        #endregion END

        // userId 的管理范围（不给时为当前用户）：ScopeDepartments 为可管理的部门编号（逗号分隔）；没有设置时管理全部部门
        string scopeUserId = string.IsNullOrEmpty(userId) ? member_id : userId;
        DataTable dtbUser = UserDao.SelectByUserId(scopeUserId);
        UserManagementScopeModel scope = null;
        if (dtbUser.Rows.Count > 0)
        {
            UserManagementScopeData data = UserManagementScopeDao.Get(scopeUserId) ?? new UserManagementScopeData { UserId = scopeUserId, ScopeType = ManagementScopeType.AllDepartments };
            int deptId = Convert.ToInt32(dtbUser.Rows[0]["dept_id"]);
            string childDeptIds = "";
            // Child ids are fetched only for this scope type, and they are filled in through the
            // ref string.
            if (data.ScopeType == ManagementScopeType.CurrentAndAllSubDepartments)
                UserManagementScopeDao.GetChildDeptIds(deptId, ref childDeptIds);
            // For CurrentAndAllSubDepartments with dept 5 and child ids 7,9, the list is 5,7,9;
            // with no children, 5, is trimmed to 5. Scope types not listed in the switch fall back
            // to the stored ScopeDepartments.
            scope = new UserManagementScopeModel
            {
                UserId = scopeUserId,
                ScopeType = data.ScopeType,
                ScopeDepartments = data.ScopeType switch
                {
                    ManagementScopeType.None => "",
                    ManagementScopeType.AllDepartments => string.Join(",", DepartmentDao.SelectAll().AsEnumerable().Select(dr => dr["dept_id"])),
                    ManagementScopeType.CurrentDepartment => deptId.ToString(),
                    ManagementScopeType.CurrentAndAllSubDepartments => (deptId + "," + childDeptIds).TrimEnd(','),
                    _ => data.ScopeDepartments ?? ""
                },
                ScopeUsers = data.ScopeUsers ?? ""
            };
        }
        // A userId with no user row gives a null scope, ReturnCode 002 and IsUserExist false.
        return new UserManagementScopeResult
        {
            ReturnUserManagementScope = scope,
            ErrorMessage = scope != null ? "" : "사용자 정보가 없습니다.",
            ReturnCode = scope != null ? "001" : "002",
            IsUserExist = scope != null
        };
    }
}
