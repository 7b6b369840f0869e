/*
 * Exercises a print service for a signed-in user: it queries status with one token, asks for a
 * pickup with another, and queries status again. It then downloads label images from the
 * configured service URL into one temp file and streams that file back as a JPEG. The two
 * downloads write to the same path with FileMode.Create, so the second image replaces the first
 * before it is sent. EmptyResult ends the request after the file is written, so no Razor view
 * renders.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.flow.config.option
{
    [Authorize]
    public class print_testModel : PageModel
    {
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<print_testModel> _stringLocalizer;
        public print_testModel(System.Net.Http.IHttpClientFactory httpClientFactory, Microsoft.Extensions.Localization.IStringLocalizer<print_testModel> stringLocalizer)
        {
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> OnGetAsync()
        {
            // 打印状态查询
            string argToken = System.Web.HttpUtility.UrlEncode("查YOUR_PRINT_STATUS_TOKEN");
            var clientStatus = new Brasator.PrintService.PrintServiceClient(_httpClientFactory);
            Brasator.PrintService.Models.PrintServiceResult printStatus = await clientStatus.Status(argToken);

            // 获取亭回值
            string argToken2 = System.Web.HttpUtility.UrlEncode("回YOUR_PRINT_PICKUP_TOKEN");
            var clientPickup = new Brasator.PrintService.PrintServiceClient(_httpClientFactory);
            Brasator.PrintService.Models.PrintServiceResult printPickup = await clientPickup.Pickup(argToken2);

            // 打印状态查询
            var clientStatus3 = new Brasator.PrintService.PrintServiceClient(_httpClientFactory);
            Brasator.PrintService.Models.PrintServiceResult printStatus3 = await clientStatus3.Status(argToken);

            // Any trailing slash is trimmed from the configured ServiceURL so the joined path has
            // exactly one slash.
            string strTaoUrl = Brasator.Print.PrintServiceInfo.ServiceURL.TrimEnd('/') + "/Label/CNLabel/YHLabelCn800.aspx?ApplicationName=DemoFlowLabelNetLib8.0_Core&pickUpMark=DemoFlow&deviceID=SYSTEM0001&userGUID=demo@example.com&imageSize=60x60&token=" + argToken;
            var response = await _httpClientFactory.CreateClient().GetAsync(strTaoUrl);
            // The response body is saved as it is, without checking the status code.
            using (var streamToWriteTo = System.IO.File.Open(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cf5f9111a07c4376ba3de1a2ce1b2cb1.jpg"), System.IO.FileMode.Create))
            {
                await (await response.Content.ReadAsStreamAsync()).CopyToAsync(streamToWriteTo);
            }

            // 淘宝图片地址抓取
            string strTaoUrl2 = Brasator.Print.PrintServiceInfo.ServiceURL.TrimEnd('/') + "/Label/CNLabel/YHLabelCn800.aspx?ApplicationName=DemoFlowLabelNetLib8.0_Core&taobaoOrderID=E2210726160901005210&pickUpMark=DemoFlow&deviceID=SYSTEM0001&userGUID=demo@example.com";
            var taoStream = await _httpClientFactory.CreateClient().GetStreamAsync(strTaoUrl2);
            // FileMode.Create truncates the existing temp file, so only this second download is
            // served.
            using (System.IO.FileStream taoFileStream = new(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cf5f9111a07c4376ba3de1a2ce1b2cb1.jpg"), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
            {
                await taoStream.CopyToAsync(taoFileStream);
            }
            Response.Clear();
            Response.Headers.Append("Cache-Control", "no-cache");
            Response.Headers.Append("Content-Encoding", "none"); //为了兼容IE
            Response.ContentType = "image/jpeg";
            await Response.SendFileAsync(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cf5f9111a07c4376ba3de1a2ce1b2cb1.jpg"));

            // The body has already been written by SendFileAsync, so an empty result keeps the
            // page markup from being appended to the image.
            return new Microsoft.AspNetCore.Mvc.EmptyResult();
        }
    }
}
