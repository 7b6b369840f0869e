/*
 * Encodes text for HTML output and treats null as an empty string.
 */
namespace ExpressOA.Base
{
    /// <summary>
    /// HTML 转义
    /// </summary>
    public class HtmlEscaper
    {
        public string Escape(string strText)
        {
            return HtmlEncoder.Default.Encode(strText ?? "");
        }
    }
}
