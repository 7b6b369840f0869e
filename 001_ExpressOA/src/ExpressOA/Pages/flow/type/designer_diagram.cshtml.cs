/*
 * Shows a read-only diagram of one flow's steps. OnGet first fills strFlowName and strFlowDesc
 * through FlowTypeService. It then reads the FLOW_PROCESS rows for the bound flow_id and exposes
 * the stored step markup (PROCESS_HTML) as strVmlDiv and the connector markup (PROCESS_LINE_HTML)
 * as strVmlLine for the page to write out.
 */
using System.Web;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Data;
using ExpressOA.Code;
using ExpressOA.Base;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// 设计器-图形展现流程
    /// </summary>
    [Authorize]
    public class designer_diagramModel : PageModel
    {
        private readonly IStringLocalizer<designer_diagramModel> _stringLocalizer;

        public designer_diagramModel(IStringLocalizer<designer_diagramModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the flow_id query value on GET as well as POST; it stays 0 when the query has
        /// no flow_id.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        private int OpUserId;
        public string strFlowName, strFlowDesc;

        /// <summary>
        /// 流程分页所需
        /// </summary>
        public long TotalItems;

        public DataTable dtbFlowProcess;
        public string strVmlDiv, strVmlLine, strMessage;

        public void OnGet()
        {
            // The ref arguments fill strFlowName and strFlowDesc for the page header.
            Model.FlowType typeModel = FlowTypeService.GetFlowTypeModel(intFlowId, ref strFlowName, ref strFlowDesc);
            //取得各个步骤信息
            DataTable dtProcess = Funs.DB.GetDataTable("SELECT * FROM FLOW_PROCESS WHERE FLOW_ID=" + intFlowId);
            // Both strings start empty so the page still has a value to write when the query
            // returns no rows.
            strVmlDiv = string.Empty;
            strVmlLine = string.Empty;
            if (dtProcess.Rows.Count > 0)
            {
                strVmlDiv = dtProcess.Rows[0]["PROCESS_HTML"].ToString();
                // Only the first FLOW_PROCESS row is read for the diagram HTML and its lines; a flow
                // with no steps leaves both empty.
                strVmlLine = dtProcess.Rows[0]["PROCESS_LINE_HTML"].ToString();
            }

        }
    }
}
