/*
 * Lists the designed steps of one flow definition. The caller is authorized first, and then the
 * flow must exist in org_flow_type. Only then are the flow's org_flow_process rows read in prcs_id
 * order, turned into FlowStepItem objects and marked success. A missing flow sets IsExist to false
 * with a message, and a rejected caller gets only the error message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流定义-步骤数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/steps_model?flowId=15
	/// </summary>
    [Route("webapi/v2/flow/query/steps_model")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryStepsModelController : ControllerBase {

		/// <summary>
		/// 获取工作流定义-步骤关系数据
		/// </summary>
		/// <param name="flowId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryStepsModelResult Get(int flowId) {
			// Only flowId is taken. It binds from the query as an int, and a missing or unparsable
			// value leaves 0 under default binding.
			// 流程的设计步骤（org_flow_process）
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			FlowQueryStepsModelResult result = new FlowQueryStepsModelResult { ReturnCode = FlowApi.Failure, FlowId = flowId };
			if (!FlowApi.AuthorizeCaller(HttpContext, out string error))
				result.ErrorMessage = error;
			else if (FlowApi.Query("SELECT flow_id FROM org_flow_type WHERE flow_id = @flow_id", new Microsoft.Data.SqlClient.SqlParameter("@flow_id", flowId)).Rows.Count == 0) {
				result.IsExist = false;
				result.ErrorMessage = "The flow does not exist.";
			} else {
				// Every column is mapped field by field through FlowApi.Text and FlowApi.Int, with
				// FlowId copied from the request. prcs_guid text that Guid.TryParse rejects,
				// including an empty value, becomes Guid.Empty. TimeOut is read only when the
				// table has a time_out column and the value is non-null; otherwise it is null.
				result.FlowStepsModelList = FlowApi.Query("SELECT * FROM org_flow_process WHERE flow_id = @flow_id ORDER BY prcs_id", new Microsoft.Data.SqlClient.SqlParameter("@flow_id", flowId))
					.AsEnumerable().Select(dr => new FlowStepItem {
						FlowId = flowId, PrcsId = FlowApi.Int(dr, "prcs_id"), PrcsName = FlowApi.Text(dr, "prcs_name"),
						PrcsGuid = Guid.TryParse(FlowApi.Text(dr, "prcs_guid"), out Guid prcsGuid) ? prcsGuid : Guid.Empty, FormsTitle = FlowApi.Text(dr, "forms_title"),
						FormsId = FlowApi.Int(dr, "forms_id"), FormsVerifyType = FlowApi.Text(dr, "forms_verify_type"), FormsRandom = FlowApi.Text(dr, "forms_random"),
						PrcsItem = FlowApi.Text(dr, "prcs_item"), AutoItem = FlowApi.Text(dr, "auto_item"), HiddenItem = FlowApi.Text(dr, "hidden_item"),
						PrcsUser = FlowApi.Text(dr, "prcs_user"), PrcsDept = FlowApi.Text(dr, "prcs_dept"), PrcsTo = FlowApi.Text(dr, "prcs_to"),
						ConditionIn = FlowApi.Text(dr, "condition_in"), ConditionOut = FlowApi.Text(dr, "condition_out"), ConditionDesc = FlowApi.Text(dr, "condition_desc"),
						Comment = FlowApi.Int(dr, "comment"), AutoType = FlowApi.Int(dr, "auto_type"), AutoUserOp = FlowApi.Text(dr, "auto_user_op"),
						AutoUser = FlowApi.Text(dr, "auto_user"), AllowBack = FlowApi.Int(dr, "allow_back"), AttachPriv = FlowApi.Text(dr, "attach_priv"),
						TimeOut = dr.Table.Columns.Contains("time_out") && dr["time_out"] != DBNull.Value ? FlowApi.Int(dr, "time_out") : null
					}).ToList();
				// An existing flow with no designed steps still returns success with an empty
				// list.
				result.ReturnCode = FlowApi.Success;
			}
			result.TotalMilliseconds = FlowApi.Milliseconds(watch);
			return result;
		}

	}
}
