/*
 * Returns a user's detail record to a caller checked by OpenWebAPI.ValidateRequest. After
 * validation it reads the user row by id, then looks up the department and role names for the
 * row's dept_id and role_id. It answers with a UserInfoResult that carries the elapsed
 * milliseconds.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

/*
 *
 * 사용자 상세 정보 처리를 담당하는 Controller 입니다.
 *
 */
[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/user/info")]
public class UserInfoController : ControllerBase
{

    /// <summary>
    /// 사용자 상세 정보를 반환 처리
    /// </summary>
    /// <returns>UserInfoResult</returns>
    [HttpGet]
    public UserInfoResult Get(string userId)
    {
        // v2 接口：验证调用方的密钥与签名（OpenWebAPI）；userId 为用户帐号
        DateTime dtStartTime = DateTime.Now;
        string error = "";
        UserInfoModel user = null;
        // When validation fails, the status becomes 401 but the body is still returned, with no
        // user and ReturnCode 002.
        if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
        {
            Response.StatusCode = StatusCodes.Status401Unauthorized;
        }
        else
        {
            // A null userId is looked up as an empty string, and only the first matching row is
            // used.
            DataTable dtbUser = UserDao.SelectByUserId(userId ?? "");
            if (dtbUser.Rows.Count > 0)
            {
                DataRow dr = dtbUser.Rows[0];
                int deptId = Convert.ToInt32(dr["dept_id"]), roleId = Convert.ToInt32(dr["role_id"]);
                DataTable dtbDept = DepartmentDao.SelectByDeptId(deptId), dtbRole = UserRoleDao.SelectByRoleId(roleId);
                // Missing department or role rows give empty names rather than failing.
                // UserNamePosition is trimmed, so an empty position leaves just the name without a
                // trailing space.
                user = new UserInfoModel
                {
                    UserId = Convert.ToString(dr["user_id"]), UserName = Convert.ToString(dr["user_name"]), Position = Convert.ToString(dr["position"]),
                    UserNamePosition = (Convert.ToString(dr["user_name"]) + " " + Convert.ToString(dr["position"])).Trim(),
                    DeptId = deptId, DeptName = dtbDept.Rows.Count > 0 ? Convert.ToString(dtbDept.Rows[0]["dept_name"]) : "", LongDeptName = StringHelper.GetLongDeptName(deptId),
                    RoleId = roleId, RoleName = dtbRole.Rows.Count > 0 ? Convert.ToString(dtbRole.Rows[0]["role_name"]) : "", RoleIdString = roleId.ToString(),
                    SecureMobile = Convert.ToString(dr["secure_mobile"]), Sex = Convert.ToInt32(dr["sex"]), DefaultMenu = Convert.ToString(dr["default_menu"]),
                    NavbarView = Convert.ToInt32(dr["navbar_view"]), NotificationAutoPop = Convert.ToBoolean(dr["notification_auto_pop"]),
                    BindIp = Convert.ToString(dr["bind_ip"]), Disabled = Convert.ToBoolean(dr["disabled"]), Culture = Convert.ToString(dr["culture"])
                };
            }
            else
            {
                error = "The user does not exist.";
            }
        }
        // ReturnCode is 001 only when a user was built. The elapsed time is cast to long, so 12.7
        // ms is reported as 12.
        return new UserInfoResult
        {
            ReturnUserInfo = user,
            ErrorMessage = error,
            ReturnCode = user != null ? "001" : "002",
            IsUserExist = user != null,
            TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
        };
    }
}
