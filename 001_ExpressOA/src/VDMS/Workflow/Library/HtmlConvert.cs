/*
 * Converts between stored HTML and editable text. Example: "a<br/>b &amp; c" becomes "a\nb & c",
 * and converting back gives "a<br />b &amp; c".
 */
using System.Net;
using System.Text.RegularExpressions;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 内容的两种形式：存储与传阅用的 HTML，显示与编辑用的文字
    /// </summary>
    public static class HtmlConvert
    {
        /// <summary>
        /// HTML 转为文字：换行与段落成为换行，其他标记去掉，字符引用还原
        /// </summary>
        public static string HtmlToFopChinese(string strHtml)
        {
            string strText = Regex.Replace(strHtml ?? "", @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
            // Tags are stripped before decoding, so an encoded "&lt;b&gt;" survives as literal
            // text instead of being removed.
            strText = Regex.Replace(strText, "<[^>]*>", "");
            return WebUtility.HtmlDecode(strText).Trim();
        }

        /// <summary>
        /// 文字转为 HTML：特殊字符写成字符引用，换行写成 &lt;br /&gt;
        /// </summary>
        public static string FopToHtmlChinese(string strText)
        {
            return WebUtility.HtmlEncode((strText ?? "").Replace("\r\n", "\n")).Replace("\n", "<br />");
        }
    }
}
