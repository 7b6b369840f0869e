/*
 * Shows one team work record on GET. SAContentTeam is read by the bound id, and the permission
 * check runs only after exactly one row is found, so a missing record gives the error div to
 * everyone. On success the public string fields are filled with display text: names resolved from
 * id columns, formatted dates, a percent image, the latest progress line, attachment markup and a
 * workflow link table. GetAction then adds a navigation script to strMessage. Fields not set on
 * the path taken stay null.
 */
using ExpressBase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.team
{
    [Authorize]
    public partial class workModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<workModel> _stringLocalizer;

        public workModel(IStringLocalizer<workModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region 属性变量

        private long _teamId = 0;
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId
        {
            get
            {
                return _teamId;
            }
            set
            {
                _teamId = value;
            }
        }
        /// <summary>
        /// Filled only on the success path of OnGet; after an early return these stay null.
        /// </summary>
        public string strName;
        public string strPercent;
        public string strDeptName;
        public string strCreatorName;
        public string strCreateDate;
        public string strLastProgress;
        public string strWorkContent;
        public string strToName;
        public string strParticipatorName;
        public string strManagerName;
        public string strLeaderName;
        public string strAttachment;
        public string strWorkflow;

        /// <summary>
        /// Set to an alert script, an error div, or the GetAction output appended at the end of
        /// OnGet.
        /// </summary>
        public string strMessage;
        #endregion

        #region 操作函数
        public void OnGet()
        {
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DBMySQL.MakeParam("Id", DbType.Int64 , 0, _teamId);
            DataTable dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentTeam", parameters, "ContentTeam");
            if (dt.Rows.Count == 1)
            {
                if (!RequestPermission.isInWorkflowGroup(_teamId, HttpContext))
                {
                    strMessage = "<script>alert(\"您没有此权限！\");history.go(-1);</script>";
                    return;
                }
                strName = dt.Rows[0]["Name"].ToString();
                // Int32.Parse throws FormatException if the CompletedPercent value is empty or not
                // an integer.
                strPercent = MakePercentImage(Int32.Parse(dt.Rows[0]["CompletedPercent"].ToString()));
                strDeptName = GetNames.GetDeptNames(dt.Rows[0]["ToDepartmentId"].ToString());
                strCreatorName = GetNames.GetUserName(dt.Rows[0]["CreateUserId"].ToString());
                // The column is turned into text and parsed back with Convert.ToDateTime, which
                // uses the current culture.
                strCreateDate = BaseBusinessLogic.FormatDate(Convert.ToDateTime(dt.Rows[0]["CreateDate"].ToString()));
                // Each id column is resolved together with a role label for display.
                strToName = GetNames.GetUserNames("领导", dt.Rows[0]["ToId"].ToString());
                strParticipatorName = GetNames.GetUserNames("参与人", dt.Rows[0]["ParticipatorId"].ToString());
                strManagerName = GetNames.GetUserNames("管理员", dt.Rows[0]["ManagerId"].ToString());
                strWorkContent = dt.Rows[0]["Content"].ToString();

                parameters = new IDataParameter[1];
                parameters[0] = DBMySQL.MakeParam("TeamId", DbType.Int64 , 0, _teamId);
                dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAProgressLastTeam", parameters, "ProgressLastTeam");
                // With any row count other than one, strLastProgress stays null.
                if (dt.Rows.Count == 1)
                {
                    string strTitle = "";
                    // strTitle is empty, so the text starts with the full-width space.
                    strLastProgress = strTitle + "　由<font color=\"blue\">" + GetNames.GetUserName(dt.Rows[0]["QCreateUserId"].ToString()) + "</font>最新更新于<font color=\"blue\">" + BaseBusinessLogic.FormatDate(Convert.ToDateTime(dt.Rows[0]["QCreateDate"].ToString())) + "</font>";
                }

                strAttachment = CaseAttachment.ReadAttachment("Team", _teamId);
                strLeaderName = strToName;

                strWorkflow = "<table id=\"work_el_leave\">";
                strWorkflow += GetWorkflow(_teamId);
                strWorkflow += "</table>";

                // On this path strMessage is still null, and appending to null gives just the
                // script text.
                string strAction = GetAction(_teamId);
                strMessage += strAction;
            }
            else
            {
                strMessage = "<div class=\"error_open\">错误：没有您所要查看的工作信息！</div>";
            }
        }

        /// <summary>
        /// Returns an empty string for users outside the workflow group. For members it returns a
        /// script that, on window load, fills the leftNavi element with links. isMember is embedded
        /// as "1" or "0" for the script to test, and g_prompts checks add more links on the client.
        /// If no branch adds links, a fallback paragraph is written. Last, each "=id'" is replaced
        /// with the team id and each "tick" with Date.now(). For example, teamId 42 turns
        /// '/Work/Team/Delete?id=id' into '/Work/Team/Delete?id=42'.
        /// </summary>
        public string GetAction(long teamId)
        {
            string strResult = "";
            bool isMember = RequestPermission.isInWorkflowGroup(teamId, HttpContext);
            if (isMember)
            {
                strResult = @"<script>
    window.onload = function() {
        addNavi();

        function addNavi() {
            document.getElementById(""leftNavi"").innerHTML = `
<a href=""#"" onclick=""linkUrl('/Work/Week/Team/Comment?pid=id')"">评论</a>在该团队创建者与参与者之间挂上标签 <h5>&nbsp;
<a class=""fold_folder"" href=""javascript:void(0);"" onclick=""fold_floder(this);""></a></h5> <div id=""ctl00_leftNavi_thawForeEndProject0_pane"" class=""""><div><p>
<a href=""#"" onclick=""linkUrl('/Work/Week/Team/Content?id=id')"">进展</a>与该团队创建者与参与者一起集中见证 </p><h5>&nbsp;
<a class=""fold_folder"" href=""javascript:void(0);"" onclick=""fold_floder(this);""></a>
</h5><div id=""ctl00_leftNavi_thawForeEndProject1_pane"" class=""""><div>
<p><a href=""#"" onclick=""linkUrl('/Work/Week/Team/Edit?id=id')"">丰富或完善</a>
该团队详细信息
</p>`;
        var isIn = false;
        if (""" + (isMember ? 1 : 0) + @""" == 1) {
            isIn = true;
            document.getElementById(""leftNavi"").innerHTML += `
<p><a href=""#"" onclick=""linkUrl('/Work/Team/Update?id=id')"">进度</a>如何通知该团队创建者与参与者 </p>
<h5>&nbsp;
<a class=""fold_folder"" href=""javascript:void(0);"" onclick=""fold_floder(this);""></a></h5><div id=""ctl00_leftNavi_thawForeEndProject1_pane"" class=""""><div>
<p><a href=""#"" onclick=""linkUrl('/Work/Team/Delete?id=id')"">删除</a>该团队 <a href=""#"" onclick=""linkUrl('/Work/Week/Team/Upload?id=id')"">追加</a>在该团队的共享区域 </p>
`;
        }
        if (g_prompts.isCompanyManager(false) || g_prompts.isDepartmentManager(false)) {
            isIn = true;
            document.getElementById(""leftNavi"").innerHTML += `
<p><a href=""#"" onclick=""linkUrl('/Work/Team/Delete?id=id')"">删除</a>该团队 <a href=""#"" onclick=""linkUrl('/Work/Week/Team/Upload?id=id')"">追加</a>在该团队的共享区域</p>
`;
        }
        if (g_prompts.isInTeamP(""id"")) {
            isIn = true;
            document.getElementById(""leftNavi"").innerHTML += `
<p><a href=""#"" onclick=""linkUrl('/Work/Week/Team/Upload?id=id')"">追加</a>在该团队的共享区域</p>`;
        }

        if (isIn === false) {
            document.getElementById(""leftNavi"").innerHTML += `<p>没有更多建议</p>`;
        }
        document.getElementById(""leftNavi"").innerHTML = document.getElementById(""leftNavi"").innerHTML.replace(/=id'/g, ""=" + teamId + @"'"").replace(/tick/g, Date.now());
        }
    }
</script>";
            }
            return strResult;
        }

        /// <summary>
        /// Links to the shared workflow sheet with member TEAM and the team id; OnGet wraps the
        /// result in a table element.
        /// </summary>
        public string GetWorkflow(long teamId)
        {
            string strResult = "<a href=\"/Common/Workflow/sheet?member=TEAM&sheetid=" + teamId + "\">查看交流工作流</a>";
            return strResult;
        }
        #endregion

    }
}
