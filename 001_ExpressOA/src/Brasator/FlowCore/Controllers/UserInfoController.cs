using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Developer;
using Brasator.FlowCore.Service;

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
        return new UserInfoResult
        {
            user = null,
            message = "TEST",
            result = false,
        };
    }
}
