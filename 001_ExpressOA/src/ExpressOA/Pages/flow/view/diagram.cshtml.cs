/*
 * Loads one flow type by the bound id and prepares what the diagram view shows: its title,
 * description, flow kind and category name, plus two HTML strings for the step boxes and their
 * lines. The HTML comes from a saved flow_process row when one exists; otherwise it is generated
 * from the flow definition.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.view
{
    [Authorize]
    public class diagramModel : PageModel
    {
        private readonly IStringLocalizer<diagramModel> _stringLocalizer;
       [BindProperty(Name="id",SupportsGet=true)]
        public int intFlowId{get;set;}
    	private int flowId;
	public string strTitle;
	public int intFlowType;
	public string strTypeName;
	public string strFlowDesc;
	public string strVmlDiv;
	public string strVmlLine;

		public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
            // 流程信息与流程图：有步骤时为各步骤及其连线，没有步骤（自由流程）时为自由流程图
            ExpressOA.Model.FlowType typeModel = ExpressOA.Code.FlowTypeService.GetFlowTypeModel(intFlowId, ref strTitle, ref strFlowDesc);
            // A missing flow type leaves intFlowType at 0 and strTypeName null; strTitle and
            // strFlowDesc keep whatever the call wrote through ref.
            intFlowType = typeModel?.FLOW_TYPE ?? 0;
            strTypeName = typeModel?.SORT_NAME;
            System.Data.DataTable dtbProcess = ExpressOA.Data.Funs.DB.ToDataTable("SELECT process_html, process_line_html FROM flow_process WHERE flow_id = @0 LIMIT 1", intFlowId);
            if (dtbProcess.Rows.Count > 0)
            {
                // A NULL column becomes an empty string here, since DBNull.ToString() returns
                // empty.
                strVmlDiv = dtbProcess.Rows[0]["process_html"].ToString();
                strVmlLine = dtbProcess.Rows[0]["process_line_html"].ToString();
            }
            else if (typeModel != null)
            {
                // HTML is generated only when no row is saved and the flow type exists; with
                // neither, both HTML strings stay null.
                new Brasator.FlowCore.WorkflowProcessDiagram { FlowId = intFlowId, PrcsId = 0, PrcsTo = "ALL_DEPT", IsView = true }.GetView(ref strVmlDiv, ref strVmlLine);
            }
        }
    }
}
