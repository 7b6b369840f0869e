/*
 * Lists plans page by page for the signed-in user and gives the view helper methods for each row.
 * OnGet takes the page size from Global.InitPageSize, counts the plans, fetches one page by size
 * and offset, and builds the pager bar. The row helpers turn a status code into text, a percentage
 * into a progress bar, and a plan id into a chain of bars from its progress rows. They also turn
 * the creator and role lists into a log link, and id lists into department or user names.
 */
using ExpressOA.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.office.plan
{
    /// <summary>
    /// 我的计划/本部门计划页面逻辑类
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
            get
            {
                // Ceiling division: 0 items gives 0 pages, 21 items at 10 per page gives 3.
                // PageSize must be non-zero before this is read.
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
        /// 计划数据表
        /// </summary>
        public DataTable dtbPlan;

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
            // The same page size drives both this field and the offset below, so the pager and the
            // fetched rows agree.
            this.PageSize = Global.InitPageSize;

            ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));

            this.TotalItems = plan.GetTotalItem();

            // The offset is (page - 1) * size with the page floored at 1. At a page size of 20,
            // page 3 skips 40 rows, and page 0 or an unbound page skips none.
            dtbPlan = plan.GetPlan(Global.InitPageSize, (Math.Max(CurrentPage, 1) - 1) * Global.InitPageSize);

            // MakePager receives the raw bound CurrentPage, not the floored value used for the
            // offset.
            this.strPager = Global.MakePager(this.PageSize, TotalItems, CurrentPage);
        }

        /// <summary>
        /// 获取计划状态
        /// </summary>
        /// <param name="status">状态代码</param>
        /// <returns>状态文字</returns>
        public string GetStatus(int status)
        {
            // Maps 0, 1, 2 and -1 to the not-started, in-progress, completed and cancelled texts.
            // Any other code falls through the switch and yields an empty string.
            string strStatus = "";
            switch (status)
            {
                case 0:
                    strStatus = "未开始";
                    break;
                case 1:
                    strStatus = "进行中";
                    break;
                case 2:
                    strStatus = "已完成";
                    break;
                case -1:
                    strStatus = "已取消";
                    break;
            }

            return strStatus;
        }

        /// <summary>
        /// 生成计划完成比例的代码
        /// </summary>
        /// <param name="completedPercent">完成比例</param>
        /// <returns>进度条代码</returns>
        public string MakePercentImage(int completedPercent)
        {
            // The flag is true only at exactly 100, so a bar at 99 is drawn with false.
            return Global.MakeProgressBar(completedPercent.ToString(), completedPercent == 100);
        }

        /// <summary>
        /// 获取计划进度
        /// </summary>
        /// <param name="strPlanId">计划标识号</param>
        /// <returns>进度文字</returns>
        public string GetBar(string strPlanId)
        {

            // A plan id that does not parse as a decimal returns null before any database call.
            // Otherwise each progress row's fcontext becomes one bar followed by a non-breaking
            // space, in the order the rows are returned. No rows gives an empty string.
            decimal findId = 0;
            if (decimal.TryParse(strPlanId, out findId))
            {
            }
            else
            {
                return null;
            }

            ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));
            DataTable dtbPlanLog = plan.GetPlanProgress(findId);

            string html = string.Empty;
            foreach (DataRow drPlanLog in dtbPlanLog.Rows)
            {
                html += Global.MakeProgressBar(drPlanLog["fcontext"].ToString(), false) + "&nbsp;";
            }

            return html;
        }

        /// <summary>
        /// 获取操作列
        /// </summary>
        /// <param name="teamId">主管编号,,分隔</param>
        /// <param name="creator">创建者</param>
        /// <param name="manager">实施人编号,,分隔</param>
        /// <param name="planId">计划标识号</param>
        /// <returns>超链接html</returns>
        public string GetAction(string teamId, string creator, string manager, string planId)
        {
            // Checks the creator first, then the comma-wrapped team list, then the manager list,
            // and each of the three grants the same log link. creator goes through long.Parse, so
            // an empty value throws. For teamId "4,15", user 15 matches because ",4,15," contains
            // ",15,".
            if (Convert.ToInt64(User.Identity.Name) == long.Parse(creator))
            {
                return "<a href=\"log?id=" + planId + "\" title=\"添加日志\" class=\"btn-lg\" style=\"\"><i class=\"bx bx-book\"></i></a>";
            }

            if (("," + teamId + ",").IndexOf("," + User.Identity.Name + ",") > -1)
            {
                return "<a href=\"log?id=" + planId + "\" title=\"添加日志\" class=\"btn-lg\" style=\"\"><i class=\"bx bx-book\"></i></a>";
            }

            if (("," + manager + ",").IndexOf("," + User.Identity.Name + ",") > -1)
            {
                return "<a href=\"log?id=" + planId + "\" title=\"添加日志\" class=\"btn-lg\" style=\"\"><i class=\"bx bx-book\"></i></a>";
            }

            return "";
        }

        /// <summary>
        /// 获取部门名称以逗号分隔的字符串
        /// </summary>
        /// <param name="deptIds">部门标识号</param>
        /// <returns>部门名称以逗号分隔的字符串</returns>
        public string GetDeptNames(string deptIds)
        {
            string strDeptNames = "";

            // Builds the name list by appending each returned row's fname, with a comma before
            // every name except the first. Rows A, B, C give "A,B,C"; a null or empty result gives
            // "".
            var dept = new Dept(long.Parse(User.Identity.Name));
            List<DataRow> listDr = dept.GetDepts(deptIds);
            if (listDr != null && listDr.Count > 0)
            {
                for (int i = 0; i < listDr.Count; i++)
                {
                    if (i == listDr.Count - 1)
                    {
                        strDeptNames += listDr[i]["fname"].ToString();
                    }
                    else
                    {
                        strDeptNames += listDr[i]["fname"].ToString() + ",";
                    }
                }
            }

            return strDeptNames;
        }

        /// <summary>
        /// 获取用户姓名以逗号分隔的字符串
        /// </summary>
        /// <param name="strTitle">用户通道标识</param>
        /// <param name="userIds">用户标识号</param>
        /// <returns>用户姓名以逗号分隔的字符串</returns>
        public string GetUserNames(string strTitle, string userIds)
        {
            // Name resolution, including how strTitle is used, is left entirely to User.GetNames.
            var user = new User(long.Parse(User.Identity.Name));
            return user.GetNames(strTitle, userIds);
        }
    }
}
