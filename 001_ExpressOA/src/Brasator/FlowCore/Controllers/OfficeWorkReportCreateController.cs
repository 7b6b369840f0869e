/*
 * Sends a work report from one account to each listed account after OpenWebAPI validates the
 * request. Attachments are downloaded once, after validation. The single resulting attachment id
 * is shared by every report inserted through WorkReportDao.
 */
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.Mvc;
using System.Threading.RateLimiting;
using System.Threading.Tasks;

namespace Brasator.FlowCore.Controllers
{
    [EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/office/workreport/create")]

    public class OfficeWorkReportCreateController : ControllerBase
    {
        [HttpPost]
        public async Task<OfficeWorkReportCreateResult> Post(OfficeWorkReportModel workReportModel)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：帐号 UserId 给帐号 ToUserId（逗号分隔）的各用户各发一份工作汇报（WorkReportDao），
            // 附件从 AttachmentDownloadURLs 下载
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new OfficeWorkReportCreateResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            DataTable dtbUser = OpenWebAPI.GetUsers(workReportModel.UserId);
            DataTable dtbToUsers = OpenWebAPI.GetUsers(workReportModel.ToUserId);
            // Requires exactly one sender row, at least one found recipient and a non-blank title.
            // Nothing is downloaded when this check fails.
            if (dtbUser.Rows.Count != 1 || dtbToUsers.Rows.Count == 0 || string.IsNullOrWhiteSpace(workReportModel.ReportTitle))
            {
                return new OfficeWorkReportCreateResult { ReturnCode = "02", ErrorMessage = "UserId, ToUserId and ReportTitle are required.", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachmentId, string downloadError) = await OpenWebAPI.DownloadAttachmentsAsync(workReportModel.AttachmentDownloadURLs, workReportModel.UserId, "workreport", HttpContext);
            // Sender columns come from the sender row's id, user_name and dept_name. Each
            // recipient is stored by its id column, e.g. two found accounts give two reports.
            DataRow from = dtbUser.Rows[0];
            foreach (DataRow to in dtbToUsers.Rows)
            {
                // ReportType defaults to "1" when null or empty, and the title is trimmed.
                // ReportTime is taken at each insert, so reports to many users can differ slightly
                // in time.
                Brasator.FlowCore.Office.WorkReportDao.Insert(new Brasator.FlowCore.Office.WorkReportData
                {
                    FromUserId = Convert.ToString(from["id"]), FromUserName = Convert.ToString(from["user_name"]), FromDeptName = Convert.ToString(from["dept_name"]),
                    ToUserId = Convert.ToString(to["id"]), ReportTitle = workReportModel.ReportTitle.Trim(), ReportType = string.IsNullOrEmpty(workReportModel.ReportType) ? "1" : workReportModel.ReportType,
                    ReportContent = workReportModel.ReportContent, ReportTime = DateTime.Now, AttachmentId = attachmentId, Important = workReportModel.Important
                });
            }
            // A download error does not change the "01" code; it is returned in DownloadError next
            // to AttachmentId.
            return new OfficeWorkReportCreateResult { ReturnCode = "01", AttachmentId = attachmentId, DownloadError = downloadError, ErrorMessage = "", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
        }
    }
}
