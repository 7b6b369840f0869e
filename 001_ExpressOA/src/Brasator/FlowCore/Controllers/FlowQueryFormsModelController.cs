/*
 * Describes the up to three forms of a flow definition and their fields. The flow's forms are read
 * first. Then the caller is authorized, the flow must exist in org_flow_type, and a nonzero
 * workflowId must name a run of that flow. Only when all checks pass are the names and field lists
 * for form numbers 1, 2 and 3 filled and the result marked success; otherwise an existence flag or
 * the error message shows which check failed.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流定义-表单关系数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/forms_model?flowId=15&workflowId=0
	/// </summary>
    [Route("webapi/v2/flow/query/forms_model")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryFormsModelController : ControllerBase {

		/// <summary>
		/// 获取工作流定义-表单关系数据
		/// </summary>
		/// <param name="flowId"></param>
		/// <param name="workflowId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryFormsModelResult Get(int flowId, long workflowId = 0) {
			// workflowId defaults to 0 when omitted, matching the sample call, while a missing
			// flowId also binds to 0. Both come from the query string.
			// 流程的表单 1-3 及其字段（workflowId 不为 0 时须为该流程的工作）
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			FlowQueryFormsModelResult result = new FlowQueryFormsModelResult { ReturnCode = FlowApi.Failure, FlowId = flowId, WorkflowId = workflowId };
			// Each joined form gets form_no 1 when it is the flow's form_id, 2 when it is
			// form_id2, and 3 otherwise. Example: form_id 7 and form_id2 9 with no third form give
			// rows numbered 1 and 2, so Name(3) is null and Fields(3) is empty. A form placed in
			// two slots matches the first WHEN and takes the earlier slot's number.
			DataTable dtbForms = FlowApi.Query("SELECT f.form_name, f.form_model, CASE f.form_id WHEN t.form_id THEN 1 WHEN t.form_id2 THEN 2 ELSE 3 END AS form_no FROM org_flow_type t"
				+ " JOIN org_flow_form f ON f.form_id IN (t.form_id, t.form_id2, t.form_id3) WHERE t.flow_id = @flow_id ORDER BY form_no", new Microsoft.Data.SqlClient.SqlParameter("@flow_id", flowId));
			if (!FlowApi.AuthorizeCaller(HttpContext, out string error))
				result.ErrorMessage = error;
			else if (FlowApi.Query("SELECT flow_id FROM org_flow_type WHERE flow_id = @flow_id", new Microsoft.Data.SqlClient.SqlParameter("@flow_id", flowId)).Rows.Count == 0) {
				result.IsFlowTypeExist = false;
				result.ErrorMessage = "The flow does not exist.";
			} else if (workflowId != 0 && FlowApi.GetRun(workflowId) is not DataRow run || workflowId != 0 && FlowApi.Int(FlowApi.GetRun(workflowId), "flow_id") != flowId) {
				result.IsWorkflowExist = false;
				result.ErrorMessage = "The workflow does not exist.";
			} else {
				// Fields parses the form_model of every row with that number and numbers the
				// fields from 1 in that order, so SequenceId restarts at 1 for each form.
				// ControlType is always left empty.
				List<FlowFormField> Fields(int formNo) => dtbForms.AsEnumerable().Where(dr => FlowApi.Int(dr, "form_no") == formNo)
					.SelectMany(dr => ExpressOA.Code.FlowFormItems.Parse(FlowApi.Text(dr, "form_model")))
					.Select((item, index) => new FlowFormField { SequenceId = index + 1, FieldId = item.Code, FieldName = item.Name, ControlType = "" }).ToList();
				// Name takes the first matching row's form_name, or null when the flow has no form
				// with that number.
				string Name(int formNo) => dtbForms.AsEnumerable().Where(dr => FlowApi.Int(dr, "form_no") == formNo).Select(dr => FlowApi.Text(dr, "form_name")).FirstOrDefault();
				(result.FormName, result.FormName2, result.FormName3) = (Name(1), Name(2), Name(3));
				(result.FormModel, result.FormModel2, result.FormModel3) = (Fields(1), Fields(2), Fields(3));
				result.ReturnCode = FlowApi.Success;
			}
			result.TotalMilliseconds = FlowApi.Milliseconds(watch);
			return result;
		}

	}
}
