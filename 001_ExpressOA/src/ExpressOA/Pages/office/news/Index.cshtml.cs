/*
 * Shows one page of the announcement list for the signed-in user, whose identity name is parsed as
 * a numeric user id. OnGet reads any TempData message, counts all announcements with empty
 * filters, clamps the requested page into the valid range, fetches that page and builds the pager
 * bar. It then stores the count in TempData for a later delete step. The view calls GetNew and the
 * two DisplayAttachment overloads for each row to render the marker icon and the attachment links.
 */
using ExpressOA.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.office.news
{
    /// <summary>
    /// 公告通知页面逻辑类
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        /// <summary>
        /// 本地化
        /// </summary>
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        /// <summary>
        /// 构造函数,初始化本地化实例
        /// </summary>
        /// <param name="stringLocalizer">本地化</param>
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 当前页码控件(隐藏控件)
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalItems;

        /// <summary>
        /// 总页数
        /// </summary>
        public long TotalPages
        {
            // Ceiling division of TotalItems by PageSize: 25 items at 10 per page gives 25 % 10 =
            // 5 > 0, so 2 + 1 = 3 pages, while 20 items gives exactly 2. PageSize must be set
            // before this is read, because a PageSize of 0 makes the integer modulo throw
            // DivideByZeroException.
            get
            {
                return (TotalItems % this.PageSize > 0) ? (TotalItems / this.PageSize + 1) : (TotalItems / this.PageSize);
            }
        }

        /// <summary>
        /// 每页的记录数
        /// </summary>
        public int PageSize;

        /// <summary>
        /// 分页页码
        /// </summary>
        public string strPager;
        /// <summary>
        /// 公告数据表
        /// </summary>
        public DataTable dtbNews;
        
        /// <summary>
        /// 临时信息(成功、错误信息)
        /// </summary>
        public string strMessage;

        /// <summary>
        /// 页加载事件过程
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;

            // Must be assigned before TotalPages is evaluated in the clamp below, since TotalPages
            // divides by it.
            PageSize = 10;
            var news = new ExpressOA.Base.News(long.Parse(User.Identity.Name));
            TotalItems = news.GetTotalItem("", "", "", "");
            // With 0 items TotalPages is 0, so Math.Max keeps the upper bound at 1. With 3 pages,
            // a request for page 0 becomes 1 and a request for page 99 becomes 3.
            CurrentPage = Math.Clamp(CurrentPage, 1, Math.Max(TotalPages, 1));
            dtbNews = news.GetNews((int)CurrentPage, PageSize, "", "", "", "", "", "");
            strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("Index");
            // 删除页据此计算删除后的条数
            TempData["TotalItems"] = TotalItems.ToString();
        }

        /// <summary>
        /// 是否显示公告通知
        /// </summary>
        /// <param name="readers">人员代码,查询时以逗号区分</param>
        /// <returns>NEW标签</returns>
        public string GetNew(string readers)
        {
            // Wrapping both the list and the searched id in commas makes the match exact per
            // entry. For readers "12,3" and user "2", ",12,3," does not contain ",2,". A reader
            // entry of 0 matches every user.
            if ((("," + readers + ",").IndexOf("," + User.Identity.Name + ",") > -1) ||
                (("," + readers + ",").IndexOf(",0,") > -1))
            {
                return "&nbsp;<span class=\"bx bx-store\"></span>";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 标题中附件
        /// </summary>
        /// <param name="attachmentId">附件地址</param>
        /// <returns>附件html</returns>
        public string DisplayAttachment(string attachmentId)
        {
            return ExpressOA.Base.Attachment.DisplayNameOnly(attachmentId);
        }

        /// <summary>
        /// 列表中附件
        /// </summary>
        /// <param name="attachmentId">附件地址</param>
        /// <param name="strCss">css</param>
        /// <returns>附件html</returns>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            return ExpressOA.Base.Attachment.DisplayIconNameOnly(attachmentId, strCss);
        }
    }
}
