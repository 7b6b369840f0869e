/*
 * Decides whether text is HTML or plain text and renders plain text as safe HTML with its line
 * breaks kept.
 */
using System.Text.RegularExpressions;

namespace ExpressOA.Base
{
    /// <summary>
    /// 内容显示的格式化
    /// </summary>
    public static class FormatExtension
    {
        /// <summary>
        /// 编辑器写的 HTML 原样显示；纯文本转义，换行显示为 &lt;br /&gt;
        /// </summary>
        public static string FormatString(string strText)
        {
            // Any tag-like run such as "<p>" or "</b>" makes the whole text count as HTML. "a < b"
            // does not match, because a letter or slash must follow "<".
            if (string.IsNullOrEmpty(strText) || Regex.IsMatch(strText, "<[a-zA-Z/][^>]*>"))
            {
                return strText ?? "";
            }
            // HtmlEncoder.Default encodes CR and LF as "&#xD;" and "&#xA;". CRLF pairs are
            // replaced first and then lone LFs, so a lone CR stays encoded.
            return HtmlEncoder.Default.Encode(strText).Replace("&#xD;&#xA;", "<br />").Replace("&#xA;", "<br />");
        }
    }
}
