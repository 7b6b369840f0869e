/*
 * Shows one announcement with its department, sender, view count, attachments and comments, and
 * accepts new comments on it. OnGet and OnPost both call IsReader, which checks that the signed-in
 * user's id, or 0, appears in the announcement's comma-separated reader list. When OnGet is
 * denied, it stores a message and redirects to the list. When it is allowed and exactly one row
 * matches, it fills the display fields, increments the view count and loads the comments. OnPost
 * HTML-encodes the comment, stores it and redirects back to the same announcement.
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
    /// 公告通知读取页面逻辑类
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        /// <summary>
        /// 本地化
        /// </summary>
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        /// <summary>
        /// 公告标题
        /// </summary>
        public string strSubject;
        /// <summary>
        /// 发布部门
        /// </summary>
        public string strDeptName;
        /// <summary>
        /// 发布人姓名
        /// </summary>
        public string strUserName;
        /// <summary>
        /// 发布时间
        /// </summary>
        public string strSendTime;
        /// <summary>
        /// 阅读计数
        /// </summary>
        public string strViewCount;
        /// <summary>
        /// 公告内容
        /// </summary>
        public string strNewsContent;
        /// <summary>
        /// 公告对应的附件列表
        /// </summary>
        public string strAttachment;
        /// <summary>
        /// 公告评论总记录数
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// 公告评论数据表
        /// </summary>
        public DataTable dtbNewsComment;

        /// <summary>
        /// 临时信息(成功、错误信息)
        /// </summary>
        public string strMessage;

        /// <summary>
        /// 构造函数,初始化本地化实例
        /// </summary>
        /// <param name="stringLocalizer">本地化</param>
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 当前公告的标识号(隐藏控件)
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intNewsId { get; set; }

        /// <summary>
        /// 页内容
        /// </summary>
        [BindProperty]
        public string strContent { get; set; }

        /// <summary>
        /// 页加载事件过程
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
            // The row is loaded before the permission check, but its fields are used only when
            // IsReader passes and exactly one row came back. With zero rows, every display field
            // stays null.
            DataTable dtbNews = ExpressOA.Base.News.GetCurrent(intNewsId);

            //判断是否该人员有阅读公告的权限
            if (IsReader())
            {
                if (dtbNews.Rows.Count == 1)
                {
                    DataRow drNews = dtbNews.Rows[0];
                    strSubject = drNews["fsubject"].ToString();

                    // fdeptid is parsed with int.Parse, so a null or non-numeric value throws. A
                    // department id with no matching row yields an empty name, not an error.
                    ExpressOA.Base.Dept dept = new ExpressOA.Base.Dept(long.Parse(User.Identity.Name));
                    DataTable dtbDept = dept.GetCurrent(int.Parse(drNews["fdeptid"].ToString()));
                    if (dtbDept.Rows.Count > 0)
                    {
                        strDeptName = dtbDept.Rows[0]["fname"].ToString();
                    }
                    else
                    {
                        strDeptName = "";
                    }

                    ExpressOA.Base.User user = new ExpressOA.Base.User(long.Parse(User.Identity.Name));
                    // fsenduserid is parsed with long.Parse and is resolved in the same way,
                    // falling back to an empty name when no user row exists.
                    DataTable dtbUser = user.GetCurrent(long.Parse(drNews["fsenduserid"].ToString()));
                    if (dtbUser.Rows.Count > 0)
                    {
                        strUserName = dtbUser.Rows[0]["fname"].ToString();
                    }
                    else
                    {
                        strUserName = "";
                    }

                    strSendTime = drNews["fsendtime"].ToString();
                    strViewCount = drNews["fviewno"].ToString();
                    strNewsContent = drNews["fcontext"].ToString();
                    strAttachment = ExpressOA.Base.Attachment.DisplayNameOnly(drNews["fattachment"].ToString());

                    // The counter is incremented after strViewCount was read, so the page shows
                    // the count from before this visit.
                    new ExpressOA.Base.News(long.Parse(User.Identity.Name)).UpdateViewCount(intNewsId);

                    dtbNewsComment = Brasator.FlowCore.Office.NewsCommentDao.SelectByNewsId(intNewsId);
                    // The comment total is the number of rows already loaded; no separate count
                    // query runs.
                    TotalItems = dtbNewsComment.Rows.Count;
                }
            }
            else
            {
                // The denial text is prefixed with the title name that GetTitleName resolves from
                // the user's title claim. It travels in TempData across the redirect, and the list
                // page shows it.
                TempData["Message"] = (new ExpressOA.Base.User(long.Parse(User.Identity.Name)))
                    .GetTitleName(User.GetTitle()) + "没有浏览此公告的权限!";
                Response.Redirect("index");
            }
        }

        /// <summary>
        /// 当前用户在信息的阅读人中，或信息发给所有人（0）
        /// </summary>
        private bool IsReader()
        {
            // Returns true only for an exact id entry or a 0 entry. For readers "3,7", user 7
            // matches on ",7,", but user 37 does not, because ",3,7," has no ",37,".
            string readers = ExpressOA.Base.News.GetReaders(intNewsId);
            return ("," + readers + ",").IndexOf("," + User.Identity.Name + ",") > -1 || ("," + readers + ",").IndexOf(",0,") > -1;
        }

        /// <summary>
        /// 页Post事件过程
        /// </summary>
        public void OnPost()
        {
            //公告评论
            if ((intNewsId > 0) && !string.IsNullOrEmpty(strContent) && IsReader())
            {
                //转义
                strContent = global::System.Net.WebUtility.HtmlEncode(strContent);

                // The comment is stored HTML-encoded, so typed markup displays as text. The
                // redirect reloads the announcement through OnGet, which shows the new comment. If
                // the id is 0, the content is empty or the user is not a reader, nothing is stored
                // and the page renders without reloading the announcement.
                ExpressOA.Base.News.AddComment(intNewsId, strContent, long.Parse(User.Identity.Name));
                Response.Redirect("read?id=" + intNewsId);
            }
        }
    }
}
