/*
 * Static message and pager helpers whose overloads all return an empty string whatever their
 * arguments, so markup built from their results gains nothing.
 */
using System.Web;

namespace Belsalia.FlowCore
{
    /// <summary>
    /// Class WebPageHelper.
    /// </summary>
    public class WebPageHelper
    {
        /// <summary>
        /// Ignores strPager, including null.
        /// </summary>
        public static string ShowPager(string strPager)
        {
            return "";
        }

        /// <summary>
        /// All ShowMessage overloads return an empty string and never use their arguments.
        /// </summary>
        public static string ShowMessage(string strMessage)
        {
            return "";
        }
        public static string ShowMessage(string strMessage, string strUrl, string currentCulture)
        {
            return "";
        }

        public static string ShowMessage(string strMessage, string strTitle, string strUrl, string currentCulture)
        {
            return "";
        }

        /// <summary>
        /// 显示消息提示对话框（带CSS样式，来自email template样式代码）
        /// </summary>
        /// <param name="strMessage">Str message.</param>
        /// <param name="strUrl">String url.</param>
        /// <param name="currentCulture"></param>
        public static string ShowMessageWithCss(string strMessage, string strUrl, string currentCulture)
        {
            // The URL and culture are ignored as well.
            return "";
        }
        public static string ShowMessageWithCss(string strMessage)
        {
            return "";
        }

        /// <summary>
        /// Ignores its argument and returns an empty string.
        /// </summary>
        public static string ShowPrompt(string strMessage)
        {

            return "";
        }

        /// <summary>
        /// 错误提示信息
        /// </summary>
        /// <param name="strMessage"></param>
        public static string ShowError(string strMessage)
        {
            // Returns an empty string for any message, including null.
            return "";
        }
    }
}
