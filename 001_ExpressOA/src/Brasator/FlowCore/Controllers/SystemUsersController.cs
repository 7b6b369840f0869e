/*
 * Returns the signed-in user's profile as key/value pairs for GET webapi/v2/system/users. It
 * applies the same userid cookie and session checks as the other system controllers. The decrypted
 * session text is re-decoded from EUC-KR and then passed to OpenWebAPI. The user's INFO parameter
 * nodes are flattened into a dictionary, and result is true only when at least one entry was
 * found.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Code;
using Brasator.FlowCore.Code.Brasator.Code.Common.WEB;
using Brasator.FlowCore.Developer;
using System.Text.Encodings.Web;

namespace Brasator.FlowCore.Controllers;

/*
 *
 * 사용자 정보 처리를 담당하는 Controller 입니다.
 *
 */
[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("webAPI")]
[ApiController]
[Route("webapi/v2/system/users")]
public class SystemUsersController : ControllerBase
{
    /// <summary>
    /// 사용자 정보를 반환 처리
    /// </summary>
    /// <returns>SystemUsersResult</returns>
    [HttpGet]
    public SystemUsersResult Get()
    {
        string? memberId = string.Empty;

        string? lang_code = string.Empty;


        // Fills the static WebProcess.postValues, which is read on the next two lines and only
        // after this call.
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
            return new SystemUsersResult
            {
                user = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        }
        #endregion END

        // Only a null session id returns here; an empty one still goes to decryption.
        if (memberId == null)
            return new SystemUsersResult
            {
                user = null,
                message = "사용자 정보가 없습니다.",
                result = false
            };
        GMF.Security.GMFSecurity gmfSecurity = new GMF.Security.GMFSecurity();
        string strResponse = gmfSecurity.Civil_DecryptSSO(memberId);

        //일반적으로 불러오면 한글이 깨진다 ⇒ 인코딩 변경
        var recvBuf = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding("EUC-KR"), System.Text.Encoding.Unicode, System.Text.Encoding.Default.GetBytes(strResponse));
        // The text's bytes in the default encoding are taken as EUC-KR and decoded into a .NET
        // string, so Korean text reaches the XML parsing below.
        strResponse = System.Text.Encoding.Unicode.GetString(recvBuf);

        DateTime dtStartTime = DateTime.Now;
        var memId = memberId;
        OpenWebAPI openWebAPI = new OpenWebAPI(new object[] { memId, "", "", DateTime.Now, dtStartTime });
        // The re-decoded text, not the raw decryption result, is what the user lookup receives.
        var strUserInfo = openWebAPI.getUserInfo(strResponse);

        System.Xml.XmlNode? xmlnode = SoapXmlUtil.Init(strResponse);
        var xmlnodes = SoapXmlUtil.GetNodes(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER + "/" + SoapXmlUtil.NODE_COLUMN_TYPE_INFO, xmlnode);

        var access_token = SoapXmlUtil.GetValue(SoapXmlUtil.PARAMETER_ERROR_MSG, xmlnode);

        System.Xml.XmlNode? xmlUserInfo = SoapXmlUtil.Init(strUserInfo);


        // Each node under the config-parameter INFO path is expected to carry key and value
        // attributes.
        var xmlnodeUserInfos = SoapXmlUtil.GetNodes(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER + "/" + SoapXmlUtil.NODE_COLUMN_TYPE_INFO, xmlUserInfo);

        Dictionary<string, object>? userInfo = new();
        foreach (var xmlnode2 in xmlnodeUserInfos)
        {
            // Removing before adding lets a repeated key keep its last value instead of making Add
            // throw.
            if (userInfo.ContainsKey(xmlnode2.Attributes["key"].Value))
                userInfo.Remove(xmlnode2.Attributes["key"].Value);
            userInfo.Add(xmlnode2.Attributes["key"].Value, xmlnode2.Attributes["value"].Value);
        }

        // An empty dictionary gives result false with the no-user message.
        return new SystemUsersResult
        {
            user = userInfo,
            message = userInfo.Count > 0 ? "" : "사용자 정보가 없습니다.",
            result = userInfo.Count > 0
        };
    }
}
