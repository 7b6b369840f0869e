/*
 * Shows the XML definition of the flow named by the flow_id query value, so it can be copied or
 * saved elsewhere.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using Microsoft.VisualBasic.FileIO;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_export_xmlModel : PageModel
    {
        #region OnGet
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }

        public string strXml;

        public void OnGet()
        {
            // 流程定义（设定与步骤）的 XML；没有该流程时为空
            if (FlowTypeFactory.GetFlowTypeRow(intFlowId) != null)
            {
                // When no flow row exists, strXml stays null and nothing is exported or shown.
                strXml = FlowTypeService.ExportXml(intFlowId);
            }
        }
        #endregion


       

    }
}
