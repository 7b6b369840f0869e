/*
 * Lists the discussion comments of one workflow. FlowApi.View receives the caller, the workflow id
 * and the empty result, and runs the callback that fills FlowRunCommentsList from
 * WorkflowCore.GetAllRunComment. The method returns whatever View gives back.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例的讨论数据
	/// 
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/run_comments?workflowId=84690&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/query/run_comments")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunCommentsController : ControllerBase {

		/// <summary>
		/// 获取工作流实例的讨论数据
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunCommentsResult Get(long workflowId, string userId) {

			FlowQueryRunCommentsResult result = new FlowQueryRunCommentsResult();
			// comment_id goes through Convert and must be non-null. A null flow_prcs stays null in
			// FlowPrcs, and every item takes the requested workflowId rather than a value from the
			// row.
			return FlowApi.View(HttpContext, workflowId, userId, result, run => result.FlowRunCommentsList = WorkflowCore.GetAllRunComment(workflowId).AsEnumerable().Select(dr => new FlowRunCommentItem
			{
				CommentId = Convert.ToInt64(dr["comment_id"]), WorkflowId = workflowId, PrcsId = FlowApi.Int(dr, "prcs_id"), PrcsName = FlowApi.Text(dr, "prcs_name"),
				FlowPrcs = dr["flow_prcs"] == DBNull.Value ? null : FlowApi.Int(dr, "flow_prcs"), UserId = FlowApi.Text(dr, "user_id"), UserName = FlowApi.Text(dr, "user_name"),
				DeptName = FlowApi.Text(dr, "dept_name"), CommentContent = FlowApi.Text(dr, "comment_content"), AttachmentId = FlowApi.Text(dr, "attachment_id"),
				EditTime = FlowApi.Time(dr, "edit_time"), CommentIp = FlowApi.Text(dr, "comment_ip")
			}).ToList());
		}

	}
}
