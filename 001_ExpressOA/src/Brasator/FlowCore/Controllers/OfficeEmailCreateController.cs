/*
 * Sends an internal email from one account to a deduplicated set of recipient ids after OpenWebAPI
 * validates the request. Attachments are downloaded into a temporary upload folder named by a
 * fresh guid. EmailService.Send then receives the message and that guid, and the count it returns
 * decides success.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using System.Threading.RateLimiting;
using System.Threading.Tasks;

namespace Brasator.FlowCore.Controllers
{
    [Route("webapi/v2/office/email/create")]
    [EnableRateLimiting("webAPI")]
    [ApiController]
    public class OfficeEmailCreateController : ControllerBase
    {
        [HttpPost]
        public async Task<OfficeEmailCreateResult> Post(OfficeEmailModel emailModel)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：以帐号 UserId 发内部邮件给帐号 ToUserId 与用户编号 ToIds（org_user.id）的各用户，
            // 附件从 AttachmentDownloadURLs 下载
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new OfficeEmailCreateResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            DataTable dtbUser = OpenWebAPI.GetUsers(emailModel.UserId);
            // Ids resolved from ToUserId are merged with those parsed from ToIds, and Distinct
            // removes repeats. For example, an account with id 7 plus ToIds "7,9" gives 7 and 9.
            List<long> toIds = OpenWebAPI.GetUsers(emailModel.ToUserId).AsEnumerable().Select(dr => Convert.ToInt64(dr["id"]))
                .Concat(ExpressOA.Common.SystemUser.ParseIds(emailModel.ToIds)).Distinct().ToList();
            // Nothing is downloaded unless there is exactly one sender row and at least one
            // recipient id.
            if (dtbUser.Rows.Count != 1 || toIds.Count == 0)
            {
                return new OfficeEmailCreateResult { ReturnCode = "02", ErrorMessage = "UserId and a recipient (ToUserId or ToIds) are required.", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            // 附件先下载到上传临时目录，发信时归入邮件附件
            string tempGuid = Guid.NewGuid().ToString("N");
            (List<string> files, string downloadError) = await OpenWebAPI.DownloadFilesAsync(emailModel.AttachmentDownloadURLs,
                Brasator.FlowCore.Office.OfficeStorage.GetTempPath(tempGuid), HttpContext);
            // The subject is cut to 1000 characters and the content to 50000, and a null becomes
            // an empty string.
            Brasator.FlowCore.Office.EmailData email = new Brasator.FlowCore.Office.EmailData
            {
                Uid = Convert.ToInt64(dtbUser.Rows[0]["id"]), ToId = string.Join(",", toIds), ToTypes = 1, FromId = 0,
                Title = ExpressOA.Common.MyValue.Left(emailModel.Subject ?? "", 1000), Content = ExpressOA.Common.MyValue.Left(emailModel.EmailContent ?? "", 50000),
                Status = 1, CreateTime = DateTime.Now, UpdateTime = DateTime.Now
            };
            // AttachmentId is read from email.Attachment after Send returns. A count of zero
            // answers "02" with "No valid recipient." even though the attachments were already
            // downloaded.
            int count = new Brasator.FlowCore.Office.EmailService().Send(email, tempGuid);
            return new OfficeEmailCreateResult
            {
                ReturnCode = count > 0 ? "01" : "02", AttachmentId = email.Attachment, DownloadError = downloadError,
                ErrorMessage = count > 0 ? "" : "No valid recipient.", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }
    }
}
