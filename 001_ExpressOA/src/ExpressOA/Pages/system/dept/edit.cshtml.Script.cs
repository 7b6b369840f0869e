using System.Text.Encodings.Web;

namespace ExpressOA.Pages.system.dept
{
    public partial class editModel
    {
        /// <summary>
        /// 把要在页面上执行的脚本接在 strTopMessage 之后
        /// </summary>
        /// <param name="js">脚本</param>
        private void ExecuteJsSubmit(string js)
        {
            strTopMessage += "<script type=\"text/javascript\">" + js + "</script>";
        }

        /// <summary>
        /// 把 HTML 转成可放进 JavaScript 双引号字符串的文本
        /// </summary>
        /// <param name="html">HTML</param>
        private static string GetFormatJs(string html)
        {
            return JavaScriptEncoder.Default.Encode(html ?? string.Empty);
        }
    }
}
