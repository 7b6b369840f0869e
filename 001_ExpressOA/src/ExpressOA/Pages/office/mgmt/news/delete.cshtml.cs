/*
 * Deletes one announcement on POST, then logs it and redirects. It computes a remaining count, and
 * only when that count is non-negative does it set a success message, write a log entry and
 * redirect. The redirect goes to the news index when no announcements remain or no Referer header
 * was sent, otherwise back to the referring page.
 */
using ExpressOA.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.news
{
    [Authorize]
    public class deleteModel : PageModel
    {
        /// <summary>
        /// 临时信息(成功、错误信息)
        /// </summary>
        public string strMessage;

        /// <summary>
        /// 当前公告编号(隐藏控件)
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intNewsId { get; set; }

        /// <summary>
        /// 当前分页(隐藏控件)
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        public void OnPost()
        {
            // The subject is read before deletion so the log text can still name the announcement.
            string strSubject = ExpressOA.Base.News.GetSubject(intNewsId);
            ExpressOA.Base.News.Delete(intNewsId);

            // A stored "5" yields 4; a missing or unparsable value falls back to a fresh count
            // taken after the delete.
            long totalItems = long.TryParse(TempData["TotalItems"] + "", out long lngTotalItems) ? lngTotalItems - 1 : ExpressOA.Base.News.CountNews();
            if (totalItems >= 0)
            {
                TempData["Message"] = "公告删除成功!";
                // The user name must parse as a long, or long.Parse throws.
                new ExpressOA.Log(long.Parse(User.Identity.Name)).Add("公告", "删除", "删除标题为" + strSubject + "的公告!");

                // This counts again rather than reusing totalItems.
                if (ExpressOA.Base.News.CountNews() == 0)
                {
                    Response.Redirect("/office/news/Index");
                }
                else
                {
                    if (Request.Headers["Referer"].ToString() == "")
                    {
                        Response.Redirect("/office/news/Index");
                    }
                    else
                    {
                        Response.Redirect(Request.Headers["Referer"].ToString());
                    }
                }
            }
        }
    }
}
