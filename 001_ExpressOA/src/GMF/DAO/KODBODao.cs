/*
 * Answers a FETCHSUB_REQ SOAP request by returning one document's content. Select first builds an
 * empty FETCHSUB_RES envelope with a RESULT node, then parses the request and passes it to
 * CheckToken. Only when the token yields an existing user does it read BIZ_DOC_ID and ask
 * PAICDocument for the bytes. A rejected token or a failed lookup is reported as ERROR_MSG inside
 * RESULT, not as an exception.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Com.Brasator.FlowCore;
using Com.Brasator.FlowCore.PDF;

namespace GMF.DAO
{
    /// <summary>
    /// 文档取出（请求 FETCHSUB_REQ）：CONFIG_PARAMETER 中 BIZ_DOC_ID 为文档编号（PAICDocument），
    /// CALL_SECURITY 中 key 为安全令牌 Base64("用户帐号|模块名|时间yyyyMMddHHmmssfff|SHA1(模块名|时间)")。
    /// 应答 FETCHSUB_RES：RESULT 下 DOCUMENT 的 BIZ_DOC_CONTENT 为文件内容（Base64）；失败时 RESULT 只有 ERROR_MSG
    /// </summary>
    public class KODBODao
    {
        /// <summary>
        /// 安全令牌的有效时间
        /// </summary>
        private static readonly TimeSpan TokenValidTime = TimeSpan.FromMinutes(5);

        public Task<string> Select(string soapXml)
        {
            XmlNode root = SoapXmlUtil.Init("FETCHSUB_RES", SoapXmlUtil.PARAMETER_VERSION_20);
            XmlNode result = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_RESULT, root);
            XmlNode request = SoapXmlUtil.Init(soapXml);
            string error;
            // error is shared by both steps: CheckToken sets it, and GetContent overwrites it when
            // the token passes, so ERROR_MSG reflects the last step that ran.
            string userId = CheckToken(request, out error);
            if (userId != null)
            {
                string docId = SoapXmlUtil.GetValue(PAICCOMMON.PARAMETER_BIZ_DOC_ID, SoapXmlUtil.GetNode(SoapXmlUtil.NODE_TYPE_INFO_CONFIG_PARAMETER, request));
                byte[] content = new PAICDocument().GetContent(userId, docId, out error);
                if (content != null)
                {
                    XmlNode document = SoapXmlUtil.AddNode(SoapXmlUtil.NODE_TYPE_INFO_DOCUMENT, result);
                    SoapXmlUtil.AddNode(SoapXmlUtil.NODE_BIZ_DOC_CONTENT, document).InnerText = Convert.ToBase64String(content);
                }
            }
            // An empty error means success. Otherwise the message goes into RESULT as a node whose
            // name attribute is ERROR_MSG and whose value attribute is the text.
            if (!string.IsNullOrEmpty(error))
                SoapXmlUtil.AddNode(new object[][] { new[] { SoapXmlUtil.NODE_NAME_ATTRIBUTE, SoapXmlUtil.PARAMETER_ERROR_MSG }, new[] { SoapXmlUtil.NODE_VALUE_ATTRIBUTE, error } }, result, "");
            return Task.FromResult(SoapXmlUtil.ToString(root));
        }

        /// <summary>
        /// 验证安全令牌，返回其中的用户帐号；令牌无效时为 null，error 为原因
        /// </summary>
        private static string CheckToken(XmlNode request, out string error)
        {
            // Starts as the generic invalid-token message so every early null return below carries
            // it; only the unknown-user case replaces it.
            error = "安全令牌无效";
            XmlNode security = SoapXmlUtil.GetNode(SoapXmlUtil.NODE_TYPE_INFO_CALL_SECURITY, request);
            string key = security?.SelectSingleNode(SoapXmlUtil.NODE_TYPE_PARAM)?.Attributes[SoapXmlUtil.NODE_KEY_ATTRIBUTE]?.Value;
            if (string.IsNullOrEmpty(key))
                return null;
            string[] parts;
            try
            {
                // Malformed Base64 throws FormatException, which is treated as an invalid token.
                parts = Encoding.UTF8.GetString(Convert.FromBase64String(key)).Split('|');
            }
            catch (FormatException)
            {
                return null;
            }
            // Checked in order: exactly four fields, the integration module name, a hash of
            // "module|time" equal to field four, a parseable timestamp, and a distance from now of
            // at most five minutes either way. Example: a token stamped 12:00:00 fails at 12:06,
            // while a check at 11:57 passes because Duration makes future stamps count too.
            if (parts.Length != 4 || parts[1] != PAICCOMMON.MODULE_NAME_ADMIN_INTEGRATION || parts[3] != SHA1Util.EncodeCalcHash(parts[1] + "|" + parts[2])
                || !DateTime.TryParseExact(parts[2], "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)
                || (DateTime.Now - time).Duration() > TokenValidTime)
                return null;
            // The account in field one must exist in the user table; this is the only failure with
            // its own message.
            if (UserDao.SelectByUserId(parts[0]).Rows.Count == 0)
            {
                error = "用户不存在";
                return null;
            }
            error = "";
            return parts[0];
        }
    }
}
