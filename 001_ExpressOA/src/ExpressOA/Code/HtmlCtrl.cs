/*
 * Builds single HTML elements as strings: class and text are HTML-encoded and the tag name is
 * inserted as given. An empty or null class omits the attribute, e.g. ("b", null, "x<y") gives
 * "<b>x&lt;y</b>". PrintAnchor encodes both text and href.
 */
using System.Net;

namespace ExpressOA.Code
{
    /// <summary>
    /// 输出 HTML 标签（内容转义）
    /// </summary>
    public static class HtmlCtrl
    {
        public static string PrintHTMLTag(string strTag, string strCss, string strText)
        {
            return "<" + strTag + (string.IsNullOrEmpty(strCss) ? "" : " class=\"" + WebUtility.HtmlEncode(strCss) + "\"") + ">" + WebUtility.HtmlEncode(strText) + "</" + strTag + ">";
        }

        public static string PrintHTMLTag(string strTag, string strText)
        {
            return PrintHTMLTag(strTag, "", strText);
        }

        public static string PrintAnchor(string strText, string strHref)
        {
            return "<a href=\"" + WebUtility.HtmlEncode(strHref) + "\">" + WebUtility.HtmlEncode(strText) + "</a>";
        }
    }
}
