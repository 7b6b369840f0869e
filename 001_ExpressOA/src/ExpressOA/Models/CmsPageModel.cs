/*
 * Razor page base for article pages: renders a post's file list through CmsPosts.FileListHtml,
 * giving empty text for a non-numeric id, and shows the innermost exception's message.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Models
{
    /// <summary>
    /// 文章阅读页面的共用成员
    /// </summary>
    public class CmsPageModel : PageModel
    {
        /// <summary>
        /// 文章的附件清单（HTML）；attachment 为文章的附件编号
        /// </summary>
        public string GetAttachmenDtb(string attachment)
        {
            return long.TryParse(attachment, out long postId) ? CmsPosts.FileListHtml(postId) : "";
        }

        /// <summary>
        /// 显示给用户的异常信息
        /// </summary>
        public string GetExceptionMsg(Exception ex)
        {
            return ex.GetBaseException().Message;
        }
    }
}
