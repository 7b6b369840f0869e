/*
 * Page-appearance helpers; this part declares the characters allowed in a date input and the
 * message table shown when a module is not set.
 */
using System.Net;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.OA
{
    /// <summary>
    /// 页面外观：当前用户（MySkin）、日期输入的字符集与提示页
    /// </summary>
    public static partial class Skin1
    {
        /// <summary>
        /// 日期输入可含的字符（如 2024-01-31）
        /// </summary>
        public const string DateChrSet = "0123456789-";

        /// <summary>
        /// 模块未设置时的提示表格
        /// </summary>
        public static string MyPageTable(IStringLocalizer localizer, string module)
        {
            // Both the module name and the localized text are HTML-encoded; a null localizer shows
            // the key MSG_NO_PARA.
            return "<table class=\"MessageBox\"><tr><td>" + WebUtility.HtmlEncode(module) + ": " + WebUtility.HtmlEncode(localizer?["MSG_NO_PARA"].Value ?? "MSG_NO_PARA") + "</td></tr></table>";
        }
    }
}
