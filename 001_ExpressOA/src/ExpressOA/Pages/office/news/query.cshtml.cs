/*
 * Searches announcements by subject and time range for the signed-in user. OnGet only surfaces a
 * TempData message. OnPost copies non-empty form values into the bound properties, then asks one
 * News instance for the match count and a second one for the rows, and sets a message when no row
 * matches. GetNew and the DisplayAttachment overloads serve the result rows in the view, as on the
 * list page.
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
    /// 查询公告通知页面逻辑类
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        /// <summary>
        /// 本地化
        /// </summary>
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        /// <summary>
        /// 标题
        /// </summary>
        [BindProperty]
        public string strSubject { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [BindProperty]
        public string strBeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [BindProperty]
        public string strEndTime { get; set; }
        /// <summary>
        /// 是否查询
        /// </summary>
        public bool isPost;
        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// 公告数据表
        /// </summary>
        public DataTable dtbNews;
        /// <summary>
        /// 临时信息(成功、错误信息)
        /// </summary>
        public string strMessage;

        /// <summary>
        /// 构造函数,初始化本地化实例
        /// </summary>
        /// <param name="stringLocalizer">本地化</param>
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 页加载事件过程
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;            
        }

        /// <summary>
        /// 页Post事件过程
        /// </summary>
        public void OnPost()
        {
            // isPost lets the view tell a search result from the initial blank form, because OnGet
            // leaves it false.
            isPost = Request.Method == "POST";
            //检查输入值
            if (!string.IsNullOrEmpty(Request.Form["strSubject"].ToString()))
                this.strSubject = Request.Form["strSubject"].ToString();
            // A field is overwritten only when its form value is non-empty, so an empty field
            // keeps whatever model binding already put into the property.
            if (!string.IsNullOrEmpty(Request.Form["strBeginTime"].ToString()))
                this.strBeginTime = Request.Form["strBeginTime"].ToString();
            if (!string.IsNullOrEmpty(Request.Form["strEndTime"]))
                this.strEndTime = Request.Form["strEndTime"].ToString();
            
            //查询的类型
            string strType = "";
            //排序方式
            string strOrder = "";

            // The type and order strings stay empty and are passed as they are. The count and the
            // row query get the same subject and time range, so TotalItems and the rows describe
            // the same filter.
            var news = new ExpressOA.Base.News(long.Parse(User.Identity.Name));
            News news1 = new News(long.Parse(User.Identity.Name));
            TotalItems = news.GetTotalItem(strSubject, strType, strBeginTime, strEndTime);
            // Passes 0 for the page and the page size, and an empty string for the fifth filter.
            // How GetNews reads these values is decided inside News.
            dtbNews = news1.GetNews(0, 0, strSubject, strType, "", strBeginTime, strEndTime, strOrder);

            // On a POST, strMessage is set only here, when no row came back. TempData is not read
            // on this path.
            if (dtbNews.Rows.Count == 0)
            {
                strMessage = "没有符合条件的记录!";
            }
        }

        /// <summary>
        /// 是否显示公告通知
        /// </summary>
        /// <param name="readers">人员代码,查询时以逗号区分</param>
        /// <returns>NEW标签</returns>
        public string GetNew(string readers)
        {
            // Uses the same comma-wrapped id match as the list page. For readers "5,0", ",5,0,"
            // contains ",0,", so an announcement sent to everyone shows the icon for any user.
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
