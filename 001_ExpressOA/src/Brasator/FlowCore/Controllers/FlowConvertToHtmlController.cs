/*
 * Serves the filled-in forms of one work item as HTML. The GET action checks the caller first,
 * then the user's right to view the work. It then joins the per-form HTML from Html with page
 * breaks and returns it either bare or wrapped in a page titled with the run name. Html reads the
 * run's data and the step's hidden fields and renders each chosen form through FlowFormItems.
 */
using System.Collections;
using Microsoft.AspNetCore.Mvc;
using ExpressOA.Code;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// 工作的表单 HTML（打印与 Word 导出 DocxExport 取用）：/api/rd/flow/ConvertToHtml/{runId}/{node}/{userId}/{formId}[?isApi=1]。
    /// userId 为 org_user.id；node 为步骤编号（0 不隐藏字段，否则隐藏该步骤的隐藏字段）；formId 为表单编号或序号 1-3（0 为全部表单）；
    /// isApi=1 时只回表单内容，否则为完整的 HTML 页。调用者须是登录的 userId 本人或带 v2 接口签名（OpenWebAPI），且 userId 可查看该工作
    /// </summary>
    [ApiController]
    [Route("api/rd/flow/ConvertToHtml/{runId}/{node}/{userId}/{formId}")]
    public class FlowConvertToHtmlController : ControllerBase
    {
        [HttpGet]
        public ActionResult Get(long runId, int node, string userId, int formId, string isApi)
        {
            string error = "";
            // A logged-in user may ask only for their own userId. Without a login, the request
            // must pass the v2 signature check, and the check's reason goes into the 401.
            if (User.Identity?.IsAuthenticated == true ? User.Identity.Name != userId : !new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                return Unauthorized(error);
            }
            if (!WorkflowCore.IsView(runId, userId))
            {
                return NotFound();
            }
            string body = string.Join(DocxPageBreak, Html(runId, node, formId).Select(form => form.Value));
            // The run name is HTML-encoded for the title; a missing run gives an empty title.
            return Content(isApi == "1" ? body : "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(FlowRunDao.SelectByRunId(runId).AsEnumerable().FirstOrDefault()?["run_name"]))
                + "</title></head><body>" + body + "</body></html>", "text/html; charset=utf-8");
        }

        /// <summary>
        /// 表单之间的分页
        /// </summary>
        public const string DocxPageBreak = "<div style='page-break-before: always;'></div>";

        /// <summary>
        /// 工作 runId 的表单（formId：表单编号或序号 1-3，0 为全部）各一项：表单名 -> 填入工作数据的只读 HTML（带表单的样式）；
        /// node 大于 0 时不显示该步骤的隐藏字段
        /// </summary>
        public static List<KeyValuePair<string, string>> Html(long runId, int node, int formId)
        {
            Hashtable hsbRunData = null;
            DataTable dtbRunData = null;
            // The run's values come back through hsbRunData. If it stays null, each form is filled
            // from an empty Hashtable.
            FlowRunDataDao.SelectDataByRunId(runId, ref hsbRunData, ref dtbRunData);
            DataRow drRun = FlowRunDao.SelectByRunId(runId).AsEnumerable().FirstOrDefault();
            // Hidden fields apply only when the run exists and node is above 0.
            DataRow drStep = drRun == null || node <= 0 ? null : FlowTypeService.GetProcessRow(Convert.ToInt32(drRun["flow_id"]), node);
            // formId 0 keeps every form; otherwise a form is kept when its id or its number equals
            // formId. Each form's CSS HTML comes first, then its filled model. hidden_item is
            // split per form, so form number 2 reads section 1.
            return WorkflowCore.Forms(runId).AsEnumerable()
                .Where(dr => formId == 0 || Convert.ToInt32(dr["form_id"]) == formId || Convert.ToInt32(dr["form_no"]) == formId)
                .Select(dr => new KeyValuePair<string, string>(Convert.ToString(dr["form_name"]), Convert.ToString(dr["form_css_html"])
                    + FlowFormItems.Fill(Convert.ToString(dr["form_model"]), hsbRunData ?? new Hashtable(), new List<string>(),
                        drStep == null ? new List<string>() : FlowFormItems.Section(Convert.ToString(drStep["hidden_item"]), Convert.ToInt32(dr["form_no"]) - 1))))
                .ToList();
        }
    }
}
