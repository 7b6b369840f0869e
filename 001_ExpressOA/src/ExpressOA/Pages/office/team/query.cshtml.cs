/*
 * Searches the teams of the signed-in user and supplies formatting helpers for the result view.
 * OnGet shows an empty form. OnPost passes the user, the name and content filters and an optional
 * date range to one stored procedure and keeps the rows in dtbTeam. The remaining methods turn
 * status codes, percentages and team ids into labels, images and permission-dependent links for
 * each row.
 */
using ExpressBase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.team
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region 属性变量

        private string _name;
        private string _teamContent;
        private string _beginDate;
        private string _endDate;
        /// <summary>
        /// Search inputs whose getters turn null into an empty string, so the filters passed to the
        /// procedure are never null.
        /// </summary>
        [BindProperty]
        public string strName
        {
            get
            {
                return (_name == null) ? "" : _name;
            }
            set
            {
                _name = value;
            }
        }
        [BindProperty]
        public string strTeamContent
        {
            get
            {
                return (_teamContent == null) ? "" : _teamContent;
            }
            set
            {
                _teamContent = value;
            }
        }
        [BindProperty]
        public string strBeginDate
        {
            get
            {
                return (_beginDate == null) ? "" : _beginDate;
            }
            set
            {
                _beginDate = value;
            }
        }
        [BindProperty]
        public string strEndDate
        {
            get
            {
                return (_endDate == null) ? "" : _endDate;
            }
            set
            {
                _endDate = value;
            }
        }
        public long TotalItems = 0;
        public DataTable dtbTeam;

        public bool isPost = false;
        public string strMessage = "";
        #endregion

        #region 操作函数
        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;

            // 当前用户所在的团队中，名称与内容包含所填文字、创建于所填日期之间的
            IDataParameter[] parameters = new IDataParameter[5];
            // The signed-in user's name is passed as the Int64 UserId parameter.
            parameters[0] = DBMySQL.MakeParam("UserId", DbType.Int64, 0, User.Identity.Name);
            parameters[1] = DBMySQL.MakeParam("Name", DbType.String, 50, strName);
            parameters[2] = DBMySQL.MakeParam("TeamContent", DbType.String, 10000, strTeamContent);
            // A date that fails to parse, including empty input, is sent as null. Example: a
            // filled begin date and an empty end date send one DateTime and one null.
            parameters[3] = DBMySQL.MakeParam("BeginDate", DbType.DateTime, 0, DateTime.TryParse(strBeginDate, out DateTime dtBegin) ? dtBegin : null);
            parameters[4] = DBMySQL.MakeParam("EndDate", DbType.DateTime, 0, DateTime.TryParse(strEndDate, out DateTime dtEnd) ? dtEnd : null);
            dtbTeam = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAQueryTeam", parameters, "QueryTeam");
            TotalItems = dtbTeam.Rows.Count;
        }

        /// <summary>
        /// Maps status codes to labels: 0 is waiting to be claimed, 1 in progress and 2 completed;
        /// any other code returns an empty string.
        /// </summary>
        public string GetStatus(int status)
        {
            string strStatus = "";
            switch (status)
            {
                case 0:
                    strStatus = "等待领取";
                    break;
                case 1:
                    strStatus = "正在进行";
                    break;
                case 2:
                    strStatus = "已经完成";
                    break;
                default:
                    break;
            }
            return strStatus;
        }

        /// <summary>
        /// Picks one of six progress images by 20-point bands, each with an inclusive upper bound:
        /// 0 gives 0.gif, 1–20 gives 20.gif, 21–40 gives 40.gif, and so on up to 81 and above,
        /// which gives 100.gif. Example: 35 falls in 21–40 and returns 40.gif; a negative value
        /// matches no band and returns an empty string.
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            string strResult = "";
            if (completedPercent == 0)
            {
                strResult = "<img src=\"/work/0.gif\" />";
            }
            else if (0 < completedPercent && completedPercent <= 20)
            {
                strResult = "<img src=\"/work/20.gif\" />";
            }
            else if (20 < completedPercent && completedPercent <= 40)
            {
                strResult = "<img src=\"/work/40.gif\" />";
            }
            else if (40 < completedPercent && completedPercent <= 60)
            {
                strResult = "<img src=\"/work/60.gif\" />";
            }
            else if (60 < completedPercent && completedPercent <= 80)
            {
                strResult = "<img src=\"/work/80.gif\" />";
            }
            else if (completedPercent > 80)
            {
                strResult = "<img src=\"/work/100.gif\" />";
            }
            return strResult;
        }

        /// <summary>
        /// Every row gets a view link; forum, edit and delete links are added only for team
        /// members. Int64.Parse throws on an id that is not a whole number.
        /// </summary>
        public string GetBar(string strTeamId)
        {
            string strResult = "　<a href=\"/Office/Team/Content?id=" + strTeamId + "\">查看</a>";
            if (RequestPermission.isInTeam(Int64.Parse(strTeamId), HttpContext))
                strResult += " | <a href=\"/Office/Team/Forum?id=" + strTeamId + "\">交流</a> | <a href=\"/Office/Team/Edit?id=" + strTeamId + "\">修改</a> | <a href=\"/Office/Team/Delete?id=" + strTeamId + "\">删除</a>";
            strResult += "<br/>";
            return strResult;
        }

        /// <summary>
        /// Workflow-group members get edit, progress and delete links; otherwise company or
        /// department managers get delete only, and everyone else gets an empty string.
        /// </summary>
        public string GetAction(string teamId, string creator, string manager)
        {
            string strResult = "";
            if (RequestPermission.isInWorkflowGroup(Int64.Parse(teamId), HttpContext))
                strResult += "<a href=\"/Office/Team/Edit?id=" + teamId + "\">修改</a> " +
                    "<a href=\"/Office/Team/Update?id=" + teamId + "\">进度</a> " +
                    "<a href=\"/Office/Team/Delete?id=" + teamId + "\">删除</a>";
            else if (RequestPermission.isCompanyManager(HttpContext) || RequestPermission.isDepartmentManager(HttpContext))
                strResult += "<a href=\"/Office/Team/Delete?id=" + teamId + "\">删除</a>";
            return strResult;
        }

        /// <summary>
        /// Returns a link to the workflow sheet for member type Team and the given id.
        /// </summary>
        public string GetWorkflow(long teamId)
        {
            string strResult = "<a href=\"/Common/Workflow/sheet?member=Team&sheetid=" + teamId + "\">查看交流工作流</a>";
            return strResult;
        }
        /// <summary>
        /// Null or empty input is returned as is, without calling GetNames.
        /// </summary>
        public string GetDeptNames(string deptIds)
        {
            if (String.IsNullOrEmpty(deptIds))
                return deptIds;
            return GetNames.GetDeptNames(deptIds);
        }

        public string GetUserNames(string strTitle, string userIds)
        {
            return GetNames.GetUserNames(strTitle, userIds);
        }
        #endregion

    }
}
