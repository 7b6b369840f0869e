/*
 * Publishes an announcement from one account to departments and users after OpenWebAPI validates
 * the request. Input failures answer "02", and only the request check also sets status 401.
 * Attachments are downloaded only after the input passes. The announcement is then added and a log
 * entry is written under the sender's numeric id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers
{
    [Route("webapi/v2/office/ancmt/create")]
    [ApiController]
    [EnableRateLimiting("webAPI")]
    public class OfficeAnnouncementCreateController : ControllerBase
    {
        [HttpPost]
        public async Task<OfficeAnnouncementCreateResult> Post(OfficeAnnouncementModel ancmtModel)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：以帐号 UserId 发布公告给部门 ToId 与人员帐号 ToUser（"ALL_USER" 为全体人员），
            // 附件从 AttachmentDownloadURLs 下载
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                // Elapsed time is cut to whole milliseconds, e.g. 12.7 becomes "12".
                return new OfficeAnnouncementCreateResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            DataTable dtbUser = OpenWebAPI.GetUsers(ancmtModel.UserId);
            // "ALL_USER" passes through unchanged. Any other value is resolved to ids joined by
            // commas, so unknown accounts drop out and finding none gives "".
            string toUser = ancmtModel.ToUser == "ALL_USER" ? "ALL_USER" : string.Join(",", OpenWebAPI.GetUsers(ancmtModel.ToUser).AsEnumerable().Select(dr => dr["id"]));
            // Missing dates default to today and to 9999-12-31. Equal dates pass, and an end
            // before the begin is refused.
            DateTime beginDate = ancmtModel.BeginDate ?? DateTime.Today, endDate = ancmtModel.EndDate ?? new DateTime(9999, 12, 31);
            // Needs exactly one sender row, a non-blank subject, and at least one of ToId or a
            // resolved ToUser.
            if (dtbUser.Rows.Count != 1 || string.IsNullOrWhiteSpace(ancmtModel.Subject) || (string.IsNullOrWhiteSpace(ancmtModel.ToId) && toUser == "") || endDate < beginDate)
            {
                return new OfficeAnnouncementCreateResult { ReturnCode = "02", ErrorMessage = "UserId, Subject, ToId or ToUser, and BeginDate not after EndDate are required.", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachmentId, string downloadError) = await OpenWebAPI.DownloadAttachmentsAsync(ancmtModel.AttachmentDownloadURLs, ancmtModel.UserId, "ancmt", HttpContext);
            long userId = Convert.ToInt64(dtbUser.Rows[0]["id"]);
            // ToId is trimmed and trailing commas are removed, e.g. " 3,8," becomes "3,8". A
            // download error is returned but does not stop publishing.
            long announcementId = new ExpressOA.Base.Announcement(userId).Add(ancmtModel.ToId?.Trim().TrimEnd(','), toUser, ancmtModel.Subject.Trim(), ancmtModel.AnnouncementContent,
                beginDate, endDate, ancmtModel.Important, attachmentId);
            new ExpressOA.Log(userId).Add("公告", "发布", "发布标题为" + ancmtModel.Subject.Trim() + "的公告!");
            return new OfficeAnnouncementCreateResult { ReturnCode = "01", AttachmentId = attachmentId, DownloadError = downloadError, ErrorMessage = "", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
        }
    }
}
