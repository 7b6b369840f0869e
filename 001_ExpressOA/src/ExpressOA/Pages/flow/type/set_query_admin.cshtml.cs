/*
 * Edits the list of users allowed to query a flow, kept in the flow row's query_user column. Both
 * handlers begin with ShowFlow, which fills the flow name and sort or sets the not-found message.
 * GET puts the stored ids and their names into the form, and POST writes the posted ids back after
 * passing them through FlowTypeService.WrapIds.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Data;
using Dapper;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_set_query_adminModel : PageModel
    {
        private readonly IStringLocalizer<type_set_query_adminModel> _stringLocalizer;

        #region OnGet
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }
        
        public string strSortId { get; set; }
        public string strFlowName;
        [BindProperty]
        public string strToUser { get; set; }

        [BindProperty]
        public string strToUserName { get; set; }
        public string strMessage;

        public void OnGet()
        {
            // 当前的人员（编号与姓名）
            if (ShowFlow(out DataRow drow))
            {
                // Outer commas are removed for editing, so ",4,9," shows as "4,9". The names are
                // joined with commas in the order UserNames gives them.
                strToUser = drow["query_user"].ToString().Trim(',');
                strToUserName = string.Join(",", FlowTypeService.UserNames(strToUser));
            }
        }

        /// <summary>
        /// 流程名称与分类；没有该流程时给出提示并返回 false
        /// </summary>
        private bool ShowFlow(out DataRow drow)
        {
            drow = FlowTypeFactory.GetFlowTypeRow(intFlowId);
            if (drow == null)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"];
                return false;
            }
            strFlowName = drow["flow_name"].ToString();
            strSortId = drow["sort_id"].ToString();
            return true;
        }
        #endregion

        #region OnPost

        public void OnPost()
        {
            // The update runs only when the flow row exists. Only the ids in strToUser are stored.
            if (ShowFlow(out DataRow drow))
            {
                Brasator.FlowCore.FlowTypeDao.UpdateQueryUser(intFlowId, FlowTypeService.WrapIds(strToUser));
                strMessage = _stringLocalizer["flow.set_query_admin.saved"];
            }
        }

        #endregion

        public type_set_query_adminModel(Microsoft.Extensions.Localization.IStringLocalizer<type_set_query_adminModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
