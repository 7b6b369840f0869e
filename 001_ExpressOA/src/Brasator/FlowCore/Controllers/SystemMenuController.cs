/*
 * Returns the signed-in user's menu list for GET webapi/v2/system/menu. The cookie and user lookup
 * steps are the same as for departments: WebProcess cookie values, GMFSecurity decryption, then an
 * OpenWebAPI user lookup that fills the static REST_InterfaceGlobal codes. After that a language
 * code is settled, and the injected CommonLocalizationService builds the menu from the access
 * value and that language.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Code.Brasator.Code.Common.WEB;
using Brasator.FlowCore.Developer;
using System.Xml;
using static Brasator.FlowCore.OpenWebAPI;
using ZalvaDex;

namespace Brasator.FlowCore.Controllers;

/*
 *
 * 시스템 메뉴 정보 처리를 담당하는 Controller 입니다.
 *
 */
[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/system/menu")]
public class SystemMenuController: ControllerBase
{
    /// <summary>
    /// Supplied by dependency injection and used only for the final menu lookup.
    /// </summary>
    private readonly CommonLocalizationService _commonLocalization;

    public SystemMenuController(CommonLocalizationService commonLocalization)
    {
        _commonLocalization = commonLocalization;
    }

    /// <summary>
    /// 나의 메뉴 정보를 반환 처리
    /// </summary>
    /// <returns>SystemMenuResult</returns>
    [HttpGet]
    public SystemMenuResult Get()
    {
        string? memberId = string.Empty;
        string? access_token = string.Empty;

        string? lang_code = string.Empty;

        if (new WebProcess().execute_by_cookie(HttpContext.Request.Cookies))
        {
            memberId = WebProcess.postValues["sappSessionId"];
            // This cookie-derived AccessToken is later overwritten by the value read from the
            // decrypted XML.
            access_token = WebProcess.postValues["AccessToken"];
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
            return new SystemMenuResult
            {
                menu = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        }
        #endregion END


        #region START 업무 소스 코드 활용

        // An empty memberId is not caught here; only a null from postValues returns early.
        if (memberId == null)
            return new SystemMenuResult
            {
                menu = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        GMF.Security.GMFSecurity gmfSecurity = new GMF.Security.GMFSecurity();
        string res_xml = gmfSecurity.Civil_DecryptSSO(memberId);

        XmlNode? xmlnode = SoapXmlUtil.Init(res_xml);
        XmlNode[]? xmlnodes = SoapXmlUtil.GetNodes(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER + "/" + SoapXmlUtil.NODE_COLUMN_TYPE_INFO, xmlnode);

        // Replaces the cookie's AccessToken, so the menu service receives the value stored under
        // PARAMETER_ERROR_MSG in the decrypted response.
        access_token = SoapXmlUtil.GetValue(SoapXmlUtil.PARAMETER_ERROR_MSG, xmlnode);

        DateTime dtStartTime = DateTime.Now;
        string memId = memberId;
        OpenWebAPI openWebAPI = new OpenWebAPI(new object[] { memId, "", "", DateTime.Now, dtStartTime });
        string? strUserInfo = openWebAPI.getUserInfo(res_xml);
        XmlNode? xmlUserInfo = SoapXmlUtil.Init(strUserInfo);
        XmlNode xmlnodeUserInfo = SoapXmlUtil.GetNode("USERINFO", xmlUserInfo);

        //RESTDB 전역변수 초기화
        _ = new GMF.GMFGlobal("", "");
        REST_InterfaceGlobal.user_code = SoapXmlUtil.GetValue("USER_ID", xmlnodeUserInfo);
        REST_InterfaceGlobal.dept_code = SoapXmlUtil.GetValue("DEPT_ID", xmlnodeUserInfo);
        REST_InterfaceGlobal.lang_code = SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo);
        REST_InterfaceGlobal.duties_code = SoapXmlUtil.GetValue("DUTY_CD", xmlnodeUserInfo);

        if (SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo) != null && SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo) != "")
        {
            // Takes the prefix before the hyphen, e.g. "zh-CN" becomes "zh" and "ko-KR" becomes
            // "ko".
            lang_code = SoapXmlUtil.GetValue("LANG_CD", xmlnodeUserInfo).Split("-")[0];
        }

        #endregion End

        gmfSecurity = null;


        // Only used when neither the cookie nor LANG_CD gave a language.
        if (string.IsNullOrEmpty(lang_code))
        {
            // Maps the global language name case-insensitively: "Korean" gives "ko", "Chinese"
            // gives "zh-CN", and any other value gives "en".
            if (GMF.GMFGlobal.Lang_Code.ToUpper() == "KOREAN")
                lang_code = "ko";
            else if (GMF.GMFGlobal.Lang_Code.ToUpper() == "CHINESE")
                lang_code = "zh-CN";
            else
                lang_code = "en";
        }

        Dictionary<string, Object> hashtable = new Dictionary<string, Object>();
        GMF.DAO.FormDao formDao = new GMF.DAO.FormDao();

        //20251016 고도화 : Start
        List<Dictionary<string, object>>? myFormsMnuList = _commonLocalization.GetMyFormsMnuList(access_token, lang_code);
        // A null menu list gives result false with the no-user message; an empty list still counts
        // as success.
        return new SystemMenuResult
        {
            menu = myFormsMnuList,
            message = myFormsMnuList != null ? "" : "사용자 정보가 없습니다.",
            result = myFormsMnuList != null
        };
    }
}
