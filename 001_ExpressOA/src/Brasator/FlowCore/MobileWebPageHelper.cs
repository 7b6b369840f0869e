/*
 * Builds HTML snippets for mobile pages. As shown, only the one-argument AppMessage returns
 * markup; AppMenu and the other overloads return null.
 */
namespace Brasator.FlowCore
{
    public class MobileWebPageHelper
    {
        /// <summary>
        /// 菜单
        /// </summary>
        /// <param name="strRequestPath"></param>
        /// <param name="requestCulture"></param>
        /// <returns></returns>
        public static string AppMenu(string strRequestPath, string requestCulture)
        {
            return null;
        }

        public static string AppMessage(string strMessage)
        {
            // HtmlEncode turns characters such as < and & into entities, so the message shows as
            // text inside the alert div.
            return "<div class=\"app-message\" role=\"alert\">" + System.Net.WebUtility.HtmlEncode(strMessage) + "</div>";
        }

        public static string AppMessage(string strMessage, string strUrl, string currentCulture)
        {         
            return null;
        }

        public static string AppMessage(string strMessage, string strTitle, string strUrl, string currentCulture)
        {
            return null;
        }
    }
}
