/*
 * Lists the files stored under one attachment id after OpenWebAPI validates the request. Each row
 * from OfficeFilesDao.SelectByAttachmentId is mapped to an OfficeFileItem, and the list is
 * returned with either code.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [Route("webapi/v2/office/query/files")]
    [EnableRateLimiting("webAPI")]
    [ApiController]
    public class OfficeQueryFilesController : ControllerBase
    {
        [HttpGet]
        public OfficeQueryFilesResult Get(string attachmentId)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：附件编号下的文件（表 org_attachment）
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new OfficeQueryFilesResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            // A null attachmentId is queried as "". add_time is read with as DateTime?, so a NULL
            // becomes null, and text columns pass through Convert.ToString. DeleteFlag copies
            // delete_flag, so any flagged rows the query returns are listed with the flag set.
            List<OfficeFileItem> files = Brasator.FlowCore.Office.OfficeFilesDao.SelectByAttachmentId(attachmentId ?? "").AsEnumerable().Select(dr => new OfficeFileItem
            {
                AttachId = Convert.ToInt64(dr["id"]), AttachType = Convert.ToString(dr["attach_type"]), AttachmentId = Convert.ToString(dr["attachment_id"]),
                Name = Convert.ToString(dr["name"]), UserId = Convert.ToString(dr["user_id"]), UserName = Convert.ToString(dr["user_name"]),
                DeptName = Convert.ToString(dr["dept_name"]), AddTime = dr["add_time"] as DateTime?, AddIp = Convert.ToString(dr["add_ip"]),
                ContentType = Convert.ToString(dr["content_type"]), ContentLength = Convert.ToInt64(dr["content_length"]), FileGuid = Convert.ToString(dr["file_guid"]),
                DeleteFlag = Convert.ToBoolean(dr["delete_flag"])
            }).ToList();
            // An empty result answers "02" with an explanatory message, and OfficeFilesList is the
            // empty list rather than null.
            return new OfficeQueryFilesResult
            {
                ReturnCode = files.Count > 0 ? "01" : "02", OfficeFilesList = files, ErrorMessage = files.Count > 0 ? "" : "No files under this attachment id.",
                TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }
    }
}
