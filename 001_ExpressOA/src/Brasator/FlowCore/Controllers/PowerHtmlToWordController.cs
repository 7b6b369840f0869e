/*
 * Converts posted HTML to a Word docx through FlowPrint.ConvertAsync after OpenWebAPI validates
 * the request. It returns the saved attachment id, the file name and pre-signed download and
 * preview links. These links are built by the OpenWebAPI instance that checked the request.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/power/convert_html_docx")]
    public class PowerHtmlToWordController : ControllerBase
    {
        [HttpPost]
        public async Task<HtmlToDocxResult> Post(HtmlToDocxSettings convertSettings)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：经打印服务把 HTML 转为 Word（docx），文件存为附件，回限时的下载与预览地址
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            OpenWebAPI openWebAPI = new OpenWebAPI();
            if (!openWebAPI.ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new HtmlToDocxResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachId, string fileName, string convertError) = await FlowPrint.ConvertAsync(HttpContext, Request.Headers["CurrentCulture"].FirstOrDefault() ?? Request.Query["CurrentCulture"].FirstOrDefault(),
                service => service.ConvertHtmlToDocxAsync(convertSettings), convertSettings.FileName, ".docx", null, "convert");
            // The culture is read from the CurrentCulture header first and then from the query
            // string. The ".docx" extension and the requested FileName go to ConvertAsync with a
            // callback that runs ConvertHtmlToDocxAsync. Success is a non-empty attachId, and the
            // links are produced even when it is empty.
            return new HtmlToDocxResult
            {
                ReturnCode = attachId != "" ? "01" : "02", ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = convertError,
                PreSignedDownloadUrl = openWebAPI.PreSignedDownload(attachId, fileName), PreSignedPreviewUrl = openWebAPI.PreSignedPreview(attachId, fileName),
                TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }
    }
}
