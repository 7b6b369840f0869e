/*
 * Lists the file records stored under one attachment id. Once FlowApi.AuthorizeCaller accepts the
 * caller, FlowFilesDao.SelectByAttachmentId supplies the rows and each row becomes a FlowFileItem.
 * An empty list is reported as a failure rather than as a success with no items.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取附件的Files列表，json
	/// 
    /// https://localhost:50001/webapi/v2/flow/query/files?attachmentId=2304001
	/// </summary>
    [Route("webapi/v2/flow/query/files")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryFilesController : ControllerBase {

		/// <summary>
		/// 获取附件的Files列表
		/// </summary>
		/// <param name="attachmentId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryFilesResult Get( string attachmentId) {

			// attachmentId binds as a string, not a number, so any query text reaches this method
			// unparsed. A missing value arrives as null.
			// 流程附件编号下的文件（org_attachment，流程的附件类型）
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			// A rejected caller returns before any query runs, with only the error and elapsed
			// time set.
			if (!FlowApi.AuthorizeCaller(HttpContext, out string error))
				return new FlowQueryFilesResult { ReturnCode = FlowApi.Failure, ErrorMessage = error, TotalMilliseconds = FlowApi.Milliseconds(watch) };
			// A null attachmentId becomes an empty string before the lookup. The id,
			// content_length and delete_flag columns go straight through Convert, so they must be
			// non-null, while the other columns go through FlowApi.Text and FlowApi.Time. Rows are
			// mapped whatever their delete_flag, and the flag is only copied into DeleteFlag.
			List<FlowFileItem> files = FlowFilesDao.SelectByAttachmentId(attachmentId ?? "").AsEnumerable().Select(dr => new FlowFileItem {
				AttachId = Convert.ToInt64(dr["id"]), AttachType = FlowApi.Text(dr, "attach_type"), AttachmentId = FlowApi.Text(dr, "attachment_id"), Name = FlowApi.Text(dr, "name"),
				UserId = FlowApi.Text(dr, "user_id"), UserName = FlowApi.Text(dr, "user_name"), DeptName = FlowApi.Text(dr, "dept_name"), AddTime = FlowApi.Time(dr, "add_time"),
				AddIp = FlowApi.Text(dr, "add_ip"), ContentType = FlowApi.Text(dr, "content_type"), ContentLength = Convert.ToInt64(dr["content_length"]),
				FileGuid = FlowApi.Text(dr, "file_guid"), DeleteFlag = Convert.ToBoolean(dr["delete_flag"])
			}).ToList();
			// Zero rows, for example an id with no files, yields Failure and the message even
			// though the caller was authorized.
			return new FlowQueryFilesResult { ReturnCode = files.Count > 0 ? FlowApi.Success : FlowApi.Failure, FlowFilesList = files,
				ErrorMessage = files.Count > 0 ? "" : "No files under this attachment id.", TotalMilliseconds = FlowApi.Milliseconds(watch) };
		}

	}
}
