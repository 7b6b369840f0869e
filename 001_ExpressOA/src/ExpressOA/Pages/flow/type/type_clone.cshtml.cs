/*
 * Page model for copying a workflow template under a new name and an optional number. OnGet reads
 * the template joined with its sort, fills the current name, number and sort id, adds an alias
 * suffix to the sort label for three flow types, and suggests a new name. OnPost checks that the
 * source still exists and that the new name and number are unused, then clones it and redirects to
 * the list designer of the copy.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;
using Brasator.FlowCore.Service;
using Microsoft.AspNetCore.Authorization;



namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_cloneModel : PageModel
    {
        private readonly IStringLocalizer<type_cloneModel> _stringLocalizer;

        public type_cloneModel(IStringLocalizer<type_cloneModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; } = 0;

        /// <summary>
        /// Not bound, so it is set only by OnGet and is not filled during OnPost.
        /// </summary>
        public string strSortId { get; set; }

        [BindProperty]
		public string strFlowNo { get; set; }

        [BindProperty]
        public string strNewFlowName { get; set; }

        public string strFlowName;

        public string strMessage;
 
        public void OnGet()
        {
            if (intFlowId <= 0)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }

            // 减少重复配置表的请求
            var flowty = DB._FlowContext.flowtypes
                .Where(x => x.FlowId == intFlowId)
                .Join(DB._FlowContext.flowsorts, ft => ft.SortId, fs => fs.SortId, (ft, fs) =>
                    new { ft.FlowId, ft.FlowNo, ft.SortId, ft.FlowName, fs.SortDesc, ft.FlowType })
                .Take(1);

            // 5/23/2025 7:46:58 PM 获取当前类型主键类型
            var flowType = flowty.Select(x => x.FlowType)
                .FirstOrDefault() ?? string.Empty;
			// Each Select/FirstOrDefault reads the same single joined row separately; a missing
			// row gives an empty string through ??.
			strFlowName = flowty.Select(x => x.FlowName)
                .FirstOrDefault() ?? string.Empty;
			strFlowNo = flowty.Select(x => x.FlowNo)
                .FirstOrDefault() ?? string.Empty;
            strSortId = flowty.Select(x => x.SortId)
                .FirstOrDefault()?.ToString() ?? string.Empty;
			var sortname = flowty.Select(x => x.SortDesc)
                .FirstOrDefault() ?? string.Empty;

            // 5/23/2025 8:24:55 PM 显示业务类型代码业务规则，系统定义别名：系列编号、工作编号、工号、系列代码、工作代码、分组、分组编号、
            if (flowType == FlowType._flagDenoter)
            {
                // Only Denoter, Reference and Nuclear get a suffix, built by formatting
                // workflow.postcode with the type's display alias; other types keep the bare sort
                // description.
                sortname = sortname + string.Format(_stringLocalizer["workflow.postcode"]
                    , PublicFunc._DisplayAliasName(EnumFlowType.Denoter)); // （系列编号：{0}）
            }
            else if (flowType == FlowType._flagRefence)
            {
                sortname = sortname + string.Format(_stringLocalizer["workflow.postcode"]
                    , PublicFunc._DisplayAliasName(EnumFlowType.Reference)); // （工作编号：{0}）
            }
            else if (flowType == FlowType._flagNuclear)
            {
                sortname = sortname + string.Format(_stringLocalizer["workflow.postcode"]
                    , PublicFunc._DisplayAliasName(EnumFlowType.Nuclear)); // （工号：{0}）
            }

            // The suggested name is the NewRow alias, " - " and the source name.
            strNewFlowName = $"{PublicFunc._DisplayAliasName(EnumFlowType.NewRow)} - " + strFlowName;
        }

        public void OnPost()
        {
            // 复制流程：新名称不能为空，名称与编号不能与已有流程相同
            if (Convert.ToInt32(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT count(*) FROM org_flow_type WHERE flow_id = @0", intFlowId)) == 0)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"]; // 该流程模版不存在或已删除
                return;
            }
            // Trimming first means a name of only spaces counts as empty, and the duplicate check
            // compares the name without surrounding blanks.
            strNewFlowName = strNewFlowName?.Trim() ?? "";
            strFlowNo = strFlowNo?.Trim() ?? "";
            if (strNewFlowName == "")
            {
                strMessage = _stringLocalizer["flow.edit.message3"];
                return;
            }
            if (Convert.ToInt32(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT count(*) FROM org_flow_type WHERE flow_name = @0", strNewFlowName)) > 0)
            {
                strMessage = _stringLocalizer["market.opinion.message23"] + strNewFlowName + _stringLocalizer["market.opinion.message24"];
                return;
            }
            // An empty number skips the uniqueness check, so the copy may share a blank number
            // with other templates.
            if (strFlowNo != "" && Convert.ToInt32(ExpressOA.Data.Funs.DB.ExecuteScalar("SELECT count(*) FROM org_flow_type WHERE flow_no = @0", strFlowNo)) > 0)
            {
                strMessage = _stringLocalizer["flow.edit.message1"];
                return;
            }
            // CloneFlowType returns the id of the new template, and the redirect opens that id in
            // designer_list.
            int intNewFlowId = ExpressOA.Code.FlowTypeService.CloneFlowType(intFlowId, strNewFlowName, strFlowNo);
            Response.Redirect("designer_list?flow_id=" + intNewFlowId);
        }
    }
}
