/*
 * Stores a discussion comment for a workflow and can attach downloaded files to it. The checks run
 * in order: caller authorization for the trimmed userId, existence of the run, and permission for
 * this user to comment at the current step; the first that fails sets the error. On success the
 * comment text is written and files are saved under an id built from the workflow, user and turn.
 * The comment is then updated with that id if any file was saved.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

    /// <summary>
    /// 提交讨论数据(只发讨论意见)
    /// </summary>
    [Route("webapi/v2/flow/run_comment/post")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowRunCommentPostController : ControllerBase {


		/// <summary>
		/// 提交讨论数据(只发讨论意见)
		/// </summary>
		/// <param name="commentPost"></param>
		/// <returns></returns>
		[HttpPost]
		public async Task<FlowRunCommentPostResult> Post(FlowRunCommentPost commentPost) {

			// As a complex type under ApiController, commentPost binds from the JSON request body,
			// and an invalid model returns 400 before this method runs.
			// 当前步骤的经办人写会签意见（步骤允许会签时），附件从 AttachmentDownloadURLs 下载（同 flow/list/get 的保存）
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			FlowRunCommentPostResult result = new FlowRunCommentPostResult { ReturnCode = FlowApi.Failure, WorkflowId = commentPost.WorkflowId };
			// A null UserId becomes an empty string and surrounding spaces are trimmed, so every
			// later check and record uses the same value.
			string userId = (commentPost.UserId ?? "").Trim();
			if (!FlowApi.Authorize(HttpContext, userId, out string error))
				result.ErrorMessage = error;
			else if (FlowApi.GetRun(commentPost.WorkflowId) == null) {
				result.IsExist = false;
				result.ErrorMessage = "The workflow does not exist.";
			} else if (FlowApi.Receive(commentPost.WorkflowId, userId) is not WorkflowRunInfo info || !info.IsOp || info.Comment != 1) {
				result.IsHaveCommentPermission = false;
				result.ErrorMessage = "The user may not comment on this workflow now.";
			} else {
				// turn_id is read from the first row of the user's current work on the run and
				// becomes part of the attachment id.
				int turnId = Convert.ToInt32(WorkflowCore.GetCurrentWorkByRunId(userId, commentPost.WorkflowId).Rows[0]["turn_id"]);
				FlowRunCommentData comment = new FlowRunCommentData { RunId = commentPost.WorkflowId, PrcsId = info.PrcsId, FlowPrcs = info.FlowPrcs, UserId = userId,
					CommentIp = new LoginManager().GetRealConnectIp(HttpContext), CommentContent = commentPost.CommentContent ?? "" };
				FlowRunCommentDao.InsertOrUpdateCommentContent(comment);
				// Example: user u1 on turn 2 gets the workflow's attachment id followed by _u1_2,
				// so each user and turn has its own attachment.
				string attachmentId = ExpressOA.Data.FlowData.AttachmentId(commentPost.WorkflowId) + "_" + userId + "_" + turnId;
				(List<string> files, result.DownloadError) = await FlowApi.SaveFilesAsync(HttpContext, commentPost.AttachmentDownloadURLs, attachmentId, "workflow_comment", userId);
				// The comment already exists at this point, and its attachment id is stored only
				// when at least one file was saved. A download error still leaves ReturnCode as
				// success, with DownloadError set.
				if (files.Count > 0) {
					comment.AttachmentId = result.AttachmentId = attachmentId;
					FlowRunCommentDao.InsertOrUpdateAttachmentId(comment);
				}
				result.ReturnCode = FlowApi.Success;
			}
			result.TotalMilliseconds = FlowApi.Milliseconds(watch);
			return result;
		}
	}
}
