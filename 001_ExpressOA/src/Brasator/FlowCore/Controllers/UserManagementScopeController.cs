using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Code.Brasator.Code.Common.WEB;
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

        if (new WebProcess().execute_by_cookie(HttpContext.Request.Cookies))
        {
            memberId = WebProcess.postValues["sappSessionId"];
            lang_code = WebProcess.postValues["lang_code"];
        }

        #region BEGIN 개발 테스트 소스코드(데이터만)
        Code.PwPrivacyUtil.DecryptInfos infos = Code.PwPrivacyUtil.GetDecryptInfos();
        string? member_id = string.Empty;

        if (!string.IsNullOrEmpty(HttpContext.Request.Cookies["userid"]))
        {
            var memberIdCookie = HttpContext.Request.Cookies["userid"];

            member_id = memberIdCookie.ToString();
        }
        else
        {
            return new UserManagementScopeResult
            {
                departments = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        }
        #endregion END

        return new UserManagementScopeResult
        {
            departments = null,
            message = "TEST",
            result = false
        };
    }
}
