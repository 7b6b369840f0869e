/*
 * Deletes a plan on POST. The current user must be in the plan's workflow group or be a company or
 * department manager. The plan is then looked up by id through a stored procedure, and only when
 * exactly one row comes back are the delete procedure and the workflow case removal run. The
 * outcome goes back only through strMessage as HTML or script text, with a link to the query page
 * that carries the bound pager value.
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

namespace ExpressOA.Pages.office.plan
{
    [Authorize]
    public class deleteModel : PageModel
    {
        #region 构造函数
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;

        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #endregion

        #region 属性变量

        private long _planId = 0;
        /// <summary>
        /// Bound from the "id" value on GET as well as POST; stays 0 when the request carries none.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPlanId
        {
            get
            {
                return _planId;
            }
            set
            {
                _planId = value;
            }
        }
        private int _page = 0;
        /// <summary>
        /// Only used to build the return link, so the user lands back on the same query page.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public int intPage
        {
            get
            {
                return _page;
            }
            set
            {
                _page = value;
            }
        }
        private string _message = "";
        /// <summary>
        /// The getter turns null into an empty string, so the view can print it without a null
        /// check.
        /// </summary>
        public string strMessage
        {
            get
            {
                return (_message == null) ? "" : _message;
            }
            set
            {
                _message = value;
            }
        }

        #endregion

        #region 操作函数
        public void OnPost()
        {
            // Passing any one of the three checks is enough. Otherwise the message is a script
            // that alerts and goes back one history entry, and nothing is queried or deleted.
            if (!RequestPermission.isInWorkflowGroup(intPlanId, HttpContext)
                && !RequestPermission.isCompanyManager(HttpContext)
                && !RequestPermission.isDepartmentManager(HttpContext))
            {
                strMessage = "<script>alert(\"您没有此权限！\");history.go(-1);</script>";
                return;
            }

            // The same parameter array is passed to both the lookup and the delete procedure, so
            // both act on the same Id.
            IDataParameter[] parameters = new IDataParameter[1] { DBMySQL.MakeParam("Id", DbType.Int64, 0, intPlanId) };
            DataTable dt = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeek", parameters, "ContentWeek");
            // Only exactly one row counts as found; zero rows or duplicates fall to the error
            // message.
            if (dt.Rows.Count == 1)
            {
                DBMySQL.RunProcedureNone(DBMySQL.Conn, "SAPlanDelete", parameters);
                // Runs after the database row is deleted, using the "Plan" case type and the id as
                // a string.
                new workflow_interface().DeleteCase("Plan", intPlanId.ToString());
                strMessage = "删除成功！<a href=\"/Office/Plan/Query?page=" + intPage + "\">点击返回</a>";
            }
            else
            {
                strMessage = "错误：没有您所要删除的计划!<a href=\"/Office/Plan/Query?page=" + intPage + "\">点击返回</a>";
            }
        }

        #endregion

    }
}
