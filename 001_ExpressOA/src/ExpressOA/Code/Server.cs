using System.Net;

namespace ExpressOA.Code
{
    /// <summary>
    /// 编码转换
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// URL 解码（表中的附件值以 URL 编码保存）
        /// </summary>
        public static string Decode(string strValue)
        {
            return WebUtility.UrlDecode(strValue ?? "");
        }
    }
}
