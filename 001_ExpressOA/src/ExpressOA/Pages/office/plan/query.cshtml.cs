/*
 * Searches plans by title, content and date range. OnGet only shows a TempData message. OnPost
 * reads the four form fields as strings, counts the matches for those filters, fetches the first
 * page of InitPageSize rows with GetPlan, and sets a message when no row came back. The row
 * helpers match the plan list page: status text, progress bars, the log link for creator, team or
 * manager, and department and user names.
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
    /// 查询计划页面逻辑类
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
        /// 计划标题
        /// </summary>
        [BindProperty]
        public string strName { get; set; }
        /// <summary>
        /// 计划内容
        /// </summary>
        [BindProperty]
        public string strPlanContent { get; set; }
        /// <summary>
        /// 计划开始日期
        /// </summary>
        [BindProperty]
        public string strBeginDate { get; set; }
        /// <summary>
        /// 计划结束日期
        /// </summary>
        [BindProperty]
        public string strEndDate { get; set; }
        /// <summary>
        /// 是否查询
        /// </summary>
        public bool isPost;
        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// 计划数据表
        /// </summary>
        public DataTable dtbPlan;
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
            // isPost lets the view tell a search result from the blank form, because OnGet leaves
            // it false.
            isPost = Request.Method == "POST";
            if (isPost == true)
            {
                //检查输入值
                strName = Request.Form["strName"].ToString();
                // Each filter ends up as the posted text or an empty string, never null, before it
                // reaches GetTotalItem.
                strPlanContent = string.IsNullOrEmpty(Request.Form["strPlanContent"].ToString()) ? ""
                    : Request.Form["strPlanContent"].ToString();
                strBeginDate = string.IsNullOrEmpty(Request.Form["strBeginDate"].ToString()) ? ""
                    : Request.Form["strBeginDate"].ToString();
                strEndDate = string.IsNullOrEmpty(Request.Form["strEndDate"].ToString()) ? ""
                    : Request.Form["strEndDate"].ToString();

                //查询条件
                ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));
                // TotalItems counts the rows that match all four filters.
                TotalItems = plan.GetTotalItem(strName, strPlanContent, strBeginDate, strEndDate);
                // Requests InitPageSize rows at offset 0, which is the first page.
                dtbPlan = plan.GetPlan(Global.InitPageSize, 0);

                // strMessage is set only when the fetched table is empty. Otherwise it stays null
                // on a POST.
                if (dtbPlan.Rows.Count == 0)
                {
                    strMessage = "没有符合条件的记录!";
                }
            }
        }

        /// <summary>
        /// 获取计划状态
        /// </summary>
        /// <param name="status">状态代码</param>
        /// <returns>状态文字</returns>
        public string GetStatus(int status)
        {
            // Maps 0, 1, 2 and -1 to the not-started, in-progress, completed and cancelled texts.
            // Any other code yields an empty string.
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
            // Calls the one-argument MakeProgressBar overload with the percentage as text. Whether
            // the bar is drawn as complete is decided inside Global.
            return Global.MakeProgressBar(completedPercent.ToString());
        }

        /// <summary>
        /// 获取计划进度
        /// </summary>
        /// <param name="strPlanId">计划标识号</param>
        /// <returns>进度文字</returns>
        public string GetBar(string strPlanId)
        {

            // A plan id that does not parse as a decimal returns null before any query. Each
            // progress row's fcontext becomes a bar followed by a non-breaking space, and no rows
            // gives an empty string.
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
            // The creator, team and manager checks all yield the same log link, so the first match
            // wins. long.Parse throws on an empty creator. For manager "8,21", user 21 matches
            // because ",8,21," contains ",21,".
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

            // Appends each returned row's fname, with a comma before every name except the first.
            // Rows A and B give "A,B"; a null or empty result gives an empty string.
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
            // Resolving strTitle and the id list is left entirely to User.GetNames, and its result
            // is returned unchanged.
            var user = new User(long.Parse(User.Identity.Name));
            return user.GetNames(strTitle, userIds);
        }

    }
}
