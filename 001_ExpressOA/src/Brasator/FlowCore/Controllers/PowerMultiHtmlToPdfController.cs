/*
 * Merges several posted HTML documents into one PDF through FlowPrint.ConvertAsync after
 * OpenWebAPI validates the request. It returns the attachment id, the file name and pre-signed
 * download and preview links. These links are built by the OpenWebAPI instance used for the
 * request check.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [ApiController]
    [Route("webapi/v2/power/convert_multi_html_pdf")]
    [EnableRateLimiting("webAPI")]
    public class PowerMultiHtmlToPdfController : ControllerBase
    {
        [HttpPost]
        public async Task<MultiHtmlToPdfResult> Post(MultiHtmlToPdfSettings multiSettings)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：经打印服务把多个 HTML 合为一个 PDF，文件存为附件，回限时的下载与预览地址
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            OpenWebAPI openWebAPI = new OpenWebAPI();
            if (!openWebAPI.ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new MultiHtmlToPdfResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachId, string fileName, string convertError) = await FlowPrint.ConvertAsync(HttpContext, Request.Headers["CurrentCulture"].FirstOrDefault() ?? Request.Query["CurrentCulture"].FirstOrDefault(),
                service => service.ConvertMultiHtmlToPdfAsync(multiSettings), multiSettings.FileName, ".pdf", null, "convert");
            // The CurrentCulture header wins over the query value of the same name. ConvertAsync
            // calls back into ConvertMultiHtmlToPdfAsync with the whole settings object and saves
            // the result with ".pdf". "01" needs a non-empty attachId, and the links are built
            // from that value in every case.
            return new MultiHtmlToPdfResult
            {
                ReturnCode = attachId != "" ? "01" : "02", ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = convertError,
                PreSignedDownloadUrl = openWebAPI.PreSignedDownload(attachId, fileName), PreSignedPreviewUrl = openWebAPI.PreSignedPreview(attachId, fileName),
                TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }
    }
}
