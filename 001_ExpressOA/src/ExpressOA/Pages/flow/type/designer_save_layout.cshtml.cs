/*
 * Saves where a flow step sits in the designer diagram from a GET request. It resolves the step
 * row from the flow_id and id query values through FlowTypeService. When such a row exists, it
 * passes the row's process_id with the left and top values to FlowProcessDao.SavePosition; an
 * unknown step is ignored.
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

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// 设计器-保存步骤流程的坐标信息
    /// </summary>
    [Authorize]
    public class designer_save_layoutModel : PageModel
    {
        public void OnGet()
        {
            // 步骤在流程图中的位置：?flow_id=流程&id=步骤编号&left=左&top=上
            DataRow drowProcess = FlowTypeService.GetProcessRow(Request.Query["flow_id"].ObjToInt(), Request.Query["id"].ObjToInt());
            if (drowProcess != null)
            {
                Brasator.FlowCore.FlowProcessDao.SavePosition(Convert.ToInt32(drowProcess["process_id"]), Request.Query["left"].ObjToInt(), Request.Query["top"].ObjToInt());
            }
        }
    }
}
