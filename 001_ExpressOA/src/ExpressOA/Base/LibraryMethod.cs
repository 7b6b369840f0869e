using System.Net;

namespace ExpressOA.Base
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public static class LibraryMethod
    {
        /// <summary>
        /// HTML 编码；isTrim 时先去掉首尾空白
        /// </summary>
        public static string HtmlEncoding(string strText, bool isTrim)
        {
            strText ??= "";
            return WebUtility.HtmlEncode(isTrim ? strText.Trim() : strText);
        }

        /// <summary>
        /// 取前 intLength 个字符
        /// </summary>
        public static string SubString(string strText, int intLength)
        {
            return SubString(strText, 0, intLength);
        }

        /// <summary>
        /// 从 intStart 起取 intLength 个字符（超出部分截去）
        /// </summary>
        public static string SubString(string strText, int intStart, int intLength)
        {
            strText ??= "";
            if (intStart >= strText.Length)
            {
                return "";
            }
            return strText.Substring(intStart, Math.Min(intLength, strText.Length - intStart));
        }
    }
}
