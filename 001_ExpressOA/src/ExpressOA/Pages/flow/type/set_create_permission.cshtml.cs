/*
 * Edits which users and departments may start a given flow. GET shows the flow name and sort for
 * flow_id. POST looks the flow up again and, if it exists, stores the posted user and department
 * id lists, each passed through FlowTypeService.WrapIds, and then reports success.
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
    public class type_set_create_permissionModel : PageModel
    {
        private readonly IStringLocalizer<type_set_create_permissionModel> _stringLocalizer;

        #region OnGet
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }
        
        public string strSortId { get; set; }
        public string strFlowName;
        [BindProperty]
        public string strToId { get; set; }

        [BindProperty]
        public string strToName { get; set; }
        public string strMessage;

        [BindProperty]
        public string strToUser { get; set; }

        [BindProperty]
        public string strToUserName { get; set; }

        
        public void OnGet()
        {
            // intFlowId is replaced with the flow_id value from Helper.Util.GetFormValue,
            // converted by ObjToInt, before the row lookup.
            intFlowId = Helper.Util.GetFormValue("flow_id").ObjToInt();
            DataRow drow = FlowTypeFactory.GetFlowTypeRow(intFlowId);
            strFlowName = drow["flow_name"].ToString();
            strSortId = drow["sort_id"].ToString();
        }
        #endregion

        #region OnPost

        public void OnPost()
        {
            // 可以新建（发起）的人员 strToUser 与部门 strToId（部门 0 为全体）
            DataRow drow = FlowTypeFactory.GetFlowTypeRow(intFlowId);
            // A missing flow returns before anything is written, so no permissions change.
            if (drow == null)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"];
                return;
            }
            // The name and sort are filled again so the page can redisplay after the save.
            strFlowName = drow["flow_name"].ToString();
            strSortId = drow["sort_id"].ToString();
            Brasator.FlowCore.FlowTypeDao.UpdateNewPriv(intFlowId, FlowTypeService.WrapIds(strToUser), FlowTypeService.WrapIds(strToId));
            strMessage = _stringLocalizer["flow.set_create_permission.saved"];
        }

        #endregion

        public type_set_create_permissionModel(Microsoft.Extensions.Localization.IStringLocalizer<type_set_create_permissionModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
