/*
 * Returns the organization chart's department list for GET webapi/v2/system/departments. A request
 * without a "userid" cookie stops at once. Otherwise the session id from WebProcess is decrypted
 * by GMFSecurity into XML, OpenWebAPI fetches the user's details, and their codes are copied into
 * the static REST_InterfaceGlobal members. GMFGlobal is then set up and OGDeptDao loads the
 * departments.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Developer;
using System.Xml;

namespace Brasator.FlowCore.Controllers;

/*
 *
 * 조직도 정보 처리를 담당하는 Controller 입니다.
 *
 */
[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/system/departments")]
public class SystemDepartmentsController : ControllerBase
{
    /// <summary>
    /// 조직도 정보를 반환 처리
    /// </summary>
    /// <returns>SystemDepartmentsResult</returns>
    [HttpGet]
    public SystemDepartmentsResult Get()
    {
        // Stays empty unless execute_by_cookie succeeds; postValues is read through the type name,
        // so it is static state and is read only after that call.
        string? memberId = string.Empty;

        string? lang_code = string.Empty;



        if (new Brasator.FlowCore.Code.Brasator.Code.Common.WEB.WebProcess().execute_by_cookie(HttpContext.Request.Cookies))
        {
            memberId = Brasator.FlowCore.Code.Brasator.Code.Common.WEB.WebProcess.postValues["sappSessionId"];
            lang_code = Brasator.FlowCore.Code.Brasator.Code.Common.WEB.WebProcess.postValues["lang_code"];
        }

        #region BEGIN 개발 테스트 소스코드(데이터만)
        Code.PwPrivacyUtil.DecryptInfos infos = Code.PwPrivacyUtil.GetDecryptInfos();
        string? member_id = string.Empty;

        // Without a non-empty userid cookie the method returns result false here, before any
        // decryption or database work.
        if (!string.IsNullOrEmpty(HttpContext.Request.Cookies["userid"]))
        {
            var memberIdCookie = HttpContext.Request.Cookies["userid"];
            
            member_id = memberIdCookie.ToString();
        }
        else
        {
            return new SystemDepartmentsResult
            {
                department = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        }
        #endregion END


        #region START 업무 소스 코드 활용
        // Only a null from postValues stops here; an empty memberId, as left when
        // execute_by_cookie fails, goes on to decryption.
        if (memberId == null)
            return new SystemDepartmentsResult
            {
                department = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        GMF.Security.GMFSecurity gmfSecurity = new GMF.Security.GMFSecurity();
        string res_xml = gmfSecurity.Civil_DecryptSSO(memberId);
        XmlNode? xmlnode = SoapXmlUtil.Init(res_xml);
        XmlNode[]? xmlnodes = SoapXmlUtil.GetNodes(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER + "/" + SoapXmlUtil.NODE_COLUMN_TYPE_INFO, xmlnode);

        string access_token = SoapXmlUtil.GetValue(SoapXmlUtil.PARAMETER_ERROR_MSG, xmlnode);

        DateTime dtStartTime = DateTime.Now;
        string memId = memberId;
        OpenWebAPI openWebAPI = new OpenWebAPI(new object[] { memId, "", "", DateTime.Now, dtStartTime });
        string? strUserInfo = openWebAPI.getUserInfo(res_xml);
        XmlNode? xmlUserInfo = SoapXmlUtil.Init(strUserInfo);
        XmlNode xmlnodeUserInfo = SoapXmlUtil.GetNode("USERINFO", xmlUserInfo);

        //REST-DB Global 변수 초기화
        _ = new GMF.GMFGlobal("", "");
        // These assignments go through the type name, so the codes are shared process-wide rather
        // than held per request.
        REST_InterfaceGlobal.user_code = SoapXmlUtil.GetValue("USER_ID", xmlnodeUserInfo);
        REST_InterfaceGlobal.dept_code = SoapXmlUtil.GetValue("DEPT_ID", xmlnodeUserInfo);
        REST_InterfaceGlobal.lang_code = SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo);
        REST_InterfaceGlobal.duties_code = SoapXmlUtil.GetValue("DUTY_CD", xmlnodeUserInfo);

        if (SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo) != null && SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo) != "")
        {
            // Keeps the part before the first hyphen, so "ko-KR" becomes "ko"; a value without a
            // hyphen is kept whole.
            lang_code = SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo).Split("-")[0];
        }
        #endregion END
        //전역변수 세팅
        GMF.GMFGlobal gmfGlobal = new GMF.GMFGlobal(GMF.GMFSystem.LICENSE_TB_COLLABORATION_PCC, true);
        // The department list is read only after the GMFGlobal on the line above has been built
        // with the license constant and true.
        GMF.DAO.OGDeptDao ogDeptDao = new GMF.DAO.OGDeptDao();
        List<Dictionary<string, object>>? departments = ogDeptDao.GetDepartmentList();

        // result only tracks whether the DAO returned a list, so an empty list still reports
        // success with an empty message.
        return new SystemDepartmentsResult
        {
            department = departments,
            message = departments != null ? "" : "사용자 정보가 없습니다.",
            result = departments != null
        };
    }
}
