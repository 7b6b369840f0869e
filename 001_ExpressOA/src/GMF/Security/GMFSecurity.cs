using System.Text;
using Brasator.FlowCore.Code.Brasator.Code.Common.WEB;

namespace GMF.Security
{
    /// <summary>
    /// 单点登录会话的解密：由单点登录服务（设置 SsoConfig:ServiceURL）把会话编号解成会话信息 XML
    /// （CONFIG_PARAMETER 下 COLUMN 节点的 key/value：USER_ID、LANG_CD；参数 ERROR_MSG 带访问令牌）
    /// </summary>
    public class GMFSecurity
    {
        static GMFSecurity()
        {
            // 调用方按 EUC-KR 转换应答文本
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// 会话信息 XML；会话无效或服务不可达时为空串
        /// </summary>
        public string Civil_DecryptSSO(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
                return "";
            (int status, string body) = WebProcess.Post("/sso/decrypt", new Dictionary<string, string> { ["sappSessionId"] = sessionId });
            return status == 200 ? body : "";
        }
    }
}
