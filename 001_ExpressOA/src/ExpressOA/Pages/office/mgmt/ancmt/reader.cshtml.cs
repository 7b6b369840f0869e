/*
 * Shows who an announcement was sent to and who has read it, grouped by department. OnGet checks
 * update rights, loads the announcement header, fetches the recipients into dtbRecipients, and
 * counts read and unread. It then builds the HTML of the department tree by walking departments
 * recursively from id 0. The recursion reads dtbRecipients and appends to sbDeptList, so both must
 * be set before childDepartment is called.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    public class readerModel : PageModel
    {
        private readonly IStringLocalizer<readerModel> _stringLocalizer;

        public readerModel(IStringLocalizer<readerModel> stringLocalizer)
        {
        }

        private long intId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        public string strTitle;
        public string strSubject;
        public string strUserName;
        public string strSendTime;

        private string strClassName;
        public System.Text.StringBuilder sbDeptList;

        private string reader;
        protected string? strTemp;

        public int intReadNum;
        public int intUnReadNum;
        public int intTotalNum;
        public string strDeptList;
        public string strMessage;

        /// <summary>
        /// 公告阅读人：按部门（树形）列出发给的人员，分已读与未读
        /// </summary>
        public void OnGet()
        {
            // The signed-in name must be numeric; otherwise long.Parse throws here, before the
            // rights check runs.
            intId = long.Parse(User.Identity.Name);
            strTitle = "阅读情况";
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = "没有管理公告的权限!";
                return;
            }
            DataTable dtbAnnouncement = new ExpressOA.Base.Announcement(intId, true).GetCurrent(intAnnouncementId);
            if (dtbAnnouncement.Rows.Count == 0)
            {
                strMessage = "没有此公告!";
                return;
            }
            strSubject = dtbAnnouncement.Rows[0]["subject"].ToString();
            strUserName = dtbAnnouncement.Rows[0]["user_name"].ToString();
            strSendTime = dtbAnnouncement.Rows[0]["send_time"].ToString();
            reader = dtbAnnouncement.Rows[0]["readers"].ToString();

            dtbRecipients = ExpressOA.Base.Announcement.GetRecipients(intAnnouncementId);
            intTotalNum = dtbRecipients.Rows.Count;
            // Counts the rows whose is_read column equals 1. For example, 8 recipients with 5 read
            // rows gives 5 read and 3 unread.
            intReadNum = dtbRecipients.Select("is_read = 1").Length;
            intUnReadNum = intTotalNum - intReadNum;

            sbDeptList = new System.Text.StringBuilder();
            // Department 0 is the starting parent, so its direct children are written with no
            // indent.
            childDepartment(0, "");
            strDeptList = sbDeptList.ToString();
        }

        /// <summary>
        /// 发给的人员（列 user_id, user_name, dept_id, dept_name, is_read）
        /// </summary>
        private System.Data.DataTable dtbRecipients;

        /// <summary>
        /// The strTemp parameter hides the protected field of the same name inside this method.
        /// 列出 deptId 的下级部门及其中发给的人员（strTemp 为缩进），再逐级列出更下级部门
        /// </summary>
        private void childDepartment(int deptId, string strTemp)
        {
            foreach (System.Data.DataRow drDept in Brasator.FlowCore.Data.DepartmentDao.SelectChildAll(deptId).Rows)
            {
                int intChildId = Convert.ToInt32(drDept["dept_id"]);
                // The filter is built by appending an int, so it is always a plain numeric
                // comparison on dept_id.
                System.Data.DataRow[] drUsers = dtbRecipients.Select("dept_id = " + intChildId);
                if (drUsers.Length > 0)
                {
                    // Only departments that hold at least one recipient produce a line. Department
                    // and user names are HTML-encoded because the result is written out as markup.
                    sbDeptList.Append("<div class=\"dept\">").Append(strTemp).Append(global::System.Net.WebUtility.HtmlEncode(drDept["dept_name"].ToString())).Append("：");
                    foreach (System.Data.DataRow drUser in drUsers)
                    {
                        strClassName = Convert.ToInt32(drUser["is_read"]) == 1 ? "read" : "unread";
                        sbDeptList.Append(" <span class=\"").Append(strClassName).Append("\">")
                            .Append(global::System.Net.WebUtility.HtmlEncode(drUser["user_name"].ToString())).Append("</span>");
                    }
                    sbDeptList.Append("</div>");
                }
                // The recursion runs whether or not this department had recipients, so a recipient
                // below a department with none is still listed. Each level adds two non-breaking
                // spaces: a child of 0 has none, a grandchild has two, and a great-grandchild has
                // four.
                childDepartment(intChildId, strTemp + "&nbsp;&nbsp;");
            }
        }
    }
}
