/*
 * Exposes the current UI culture name as the logged-in user's locale.
 */
using System.Globalization;

namespace ExpressBase.Common.Singletons
{
    /// <summary>
    /// 当前登录用户的信息
    /// </summary>
    public static class CoreUsers
    {
        /// <summary>
        /// 当前登录用户的语言（本次请求的界面语言）
        /// </summary>
        public static string LoggedInLocale
        {
            // Read fresh on each access, so it follows the culture the current request has set,
            // for example "zh-TW".
            get { return CultureInfo.CurrentUICulture.Name; }
        }
    }
}
