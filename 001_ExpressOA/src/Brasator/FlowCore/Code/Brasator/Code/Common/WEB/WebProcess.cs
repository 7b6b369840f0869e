/*
 * Checks a single sign-on session by posting the browser's session cookie to the configured
 * service. When the service confirms the session for the same user, the session id, access token
 * and language are kept for the current request. The values live in HttpContext.Items, so every
 * request starts from empty values. The static Post helper also serves the access-token lookup.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Code.Brasator.Code.Common.WEB
{
    /// <summary>
    /// 单点登录代理：用浏览器带来的单点登录 Cookie（sappSessionId 会话编号、userid 用户帐号）向单点登录服务
    /// （设置 SsoConfig:ServiceURL）确认会话；会话有效且属于 userid 时，本请求的 postValues 得到
    /// sappSessionId、AccessToken 与 lang_code
    /// </summary>
    public class WebProcess
    {
        /// <summary>
        /// Key in HttpContext.Items under which the current request's confirmed values are kept.
        /// </summary>
        private const string ItemKey = "WebProcess.postValues";

        /// <summary>
        /// One client is shared by all requests. A call that runs longer than 15 seconds ends as a
        /// TaskCanceledException, which Post turns into status 0.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// 本请求确认过的会话值（sappSessionId、AccessToken、lang_code；未确认时为空串）
        /// </summary>
        public static Dictionary<string, string> postValues
        {
            get
            {
                HttpContext context = global::ExpressOA.Code.Context.HttpContext;
                // Outside a request a fresh dictionary is returned on each read, and nothing
                // written to it is kept.
                if (context == null)
                    return NewValues();
                if (context.Items[ItemKey] is not Dictionary<string, string> values)
                {
                    values = NewValues();
                    context.Items[ItemKey] = values;
                }
                return values;
            }
        }

        private static Dictionary<string, string> NewValues()
        {
            return new Dictionary<string, string> { ["sappSessionId"] = "", ["AccessToken"] = "", ["lang_code"] = "" };
        }

        /// <summary>
        /// 单点登录服务地址
        /// </summary>
        public static string ServiceURL
        {
            get
            {
                // A missing configuration or setting yields "", and Post then skips the call.
                return global::FlowCore.DbConfig.Configuration?["SsoConfig:ServiceURL"] ?? "";
            }
        }

        /// <summary>
        /// 向单点登录服务提交表单（path 为服务内路径），返回状态码与应答文本；服务不可达时状态码为 0
        /// </summary>
        public static (int, string) Post(string path, Dictionary<string, string> form)
        {
            if (string.IsNullOrEmpty(ServiceURL))
                return (0, "");
            // The call blocks until the reply arrives. A trailing slash is trimmed from the base
            // address, so a base ending in "/" plus "/sso/session" keeps a single slash.
            try
            {
                using HttpResponseMessage response = httpClient.PostAsync(ServiceURL.TrimEnd('/') + path, new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
                return ((int)response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Only network failures and timeouts become status 0; other exceptions reach the
                // caller.
                return (0, "");
            }
        }

        /// <summary>
        /// 由 Cookie 确认单点登录会话：会话有效且属于 Cookie userid 的用户时为真，并填 postValues
        /// </summary>
        public bool execute_by_cookie(IRequestCookieCollection cookies)
        {
            string sessionId = cookies["sappSessionId"];
            string userId = cookies["userid"];
            // Both cookies are required; if either is missing, there is no session.
            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(userId))
                return false;
            (int status, string body) = Post("/sso/session", new Dictionary<string, string> { ["sappSessionId"] = sessionId });
            if (status != 200)
                return false;
            using JsonDocument json = JsonDocument.Parse(body);
            // The reply's userid must equal the cookie value exactly, so a session that belongs to
            // another user is refused.
            if (json.RootElement.GetProperty("userid").GetString() != userId)
                return false;
            // The values are written only after every check passes; a failed check leaves them as
            // they were for this request.
            postValues["sappSessionId"] = sessionId;
            postValues["AccessToken"] = json.RootElement.GetProperty("AccessToken").GetString();
            postValues["lang_code"] = json.RootElement.GetProperty("lang_code").GetString() ?? "";
            return true;
        }

        /// <summary>
        /// 访问令牌所属的用户帐号；令牌无效时为空串
        /// </summary>
        public static string GetUserIdByAccessToken(string accessToken)
        {
            // An empty token skips the call, and any reply other than 200 yields "".
            if (string.IsNullOrEmpty(accessToken))
                return "";
            (int status, string body) = Post("/sso/token", new Dictionary<string, string> { ["AccessToken"] = accessToken });
            if (status != 200)
                return "";
            using JsonDocument json = JsonDocument.Parse(body);
            return json.RootElement.GetProperty("userid").GetString() ?? "";
        }
    }
}
