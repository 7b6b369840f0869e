/*
 * Translates page text through the IStringLocalizerFactory in the request's services, using the
 * page model's type as the resource source.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Data
{
    /// <summary>
    /// 页面文本的本地化
    /// </summary>
    public static class EbStringExtensions
    {
        /// <summary>
        /// 按页面的资源翻译；没有资源时为原文
        /// </summary>
        public static string Translate(this string strText, EBClient ebClient, PageModel page)
        {
            IStringLocalizerFactory factory = page.HttpContext.RequestServices.GetService<IStringLocalizerFactory>();
            // With no factory registered, the text comes back unchanged. Otherwise the localizer's
            // indexer returns the key itself when no resource entry exists.
            return factory == null ? strText : factory.Create(page.GetType())[strText];
        }
    }
}
