/*
 * Converts posted HTML to a PDF through FlowPrint.ConvertAsync after OpenWebAPI validates the
 * request. It returns the saved attachment id, the file name and pre-signed download and preview
 * links. These links are built by the same OpenWebAPI instance that checked the request.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [ApiController]
    [EnableRateLimiting("webAPI")]
    [Route("webapi/v2/power/convert_html_pdf")]
    public class PowerHtmlToPdfController : ControllerBase
    {
        [HttpPost]
        public async Task<HtmlToPdfResult> Post(HtmlToPdfSettings convertSettings)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：经打印服务把 HTML 转为 PDF，文件存为附件，回限时的下载与预览地址
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            OpenWebAPI openWebAPI = new OpenWebAPI();
            if (!openWebAPI.ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new HtmlToPdfResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            (string attachId, string fileName, string convertError) = await FlowPrint.ConvertAsync(HttpContext, Request.Headers["CurrentCulture"].FirstOrDefault() ?? Request.Query["CurrentCulture"].FirstOrDefault(),
                service => service.ConvertHtmlToPdfAsync(convertSettings), convertSettings.FileName, ".pdf", null, "convert");
            // The culture comes from the CurrentCulture header, or from the query string when the
            // header is absent. ConvertAsync receives a callback that runs ConvertHtmlToPdfAsync
            // on the service it supplies. An empty attachId answers "02", but both links are built
            // from it either way.
            return new HtmlToPdfResult
            {
                ReturnCode = attachId != "" ? "01" : "02", ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = convertError,
                PreSignedDownloadUrl = openWebAPI.PreSignedDownload(attachId, fileName), PreSignedPreviewUrl = openWebAPI.PreSignedPreview(attachId, fileName),
                TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
            };
        }
    }
}
