/*
 * Wraps the signed print service in three calls: Status checks its health, Pickup requests a test
 * pickup PDF, and Download fetches a finished file. The service object is configured once in the
 * constructor. The same IHttpClientFactory serves both the service and Download. Download accepts
 * a PrintServiceResult only when ReturnCode is "0" and DownloadURL is set.
 */
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Brasator.Print;
using Brasator.PrintService.Models;

namespace Brasator.PrintService
{
    /// <summary>
    /// 打印服务客户端：按 PrintServiceInfo 的设置配好 Brasator.FlowCore.PrintService（签名请求）后转给它
    /// </summary>
    public class PrintServiceClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// 已配置地址、密钥与语言的打印服务调用
        /// </summary>
        public global::Brasator.FlowCore.PrintService Service { get; }

        public PrintServiceClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
            // Address, keys, validity and culture name are copied here once, so later changes to
            // PrintServiceInfo or the culture do not reach this instance.
            Service = new global::Brasator.FlowCore.PrintService(httpClientFactory)
            {
                ServiceURL = PrintServiceInfo.ServiceURL,
                ApiKey = PrintServiceInfo.AccessKey,
                ApiSecret = PrintServiceInfo.SecretKey,
                ApiValidSeconds = PrintServiceInfo.ApiValidSeconds,
                CurrentCulture = CultureInfo.CurrentCulture.Name
            };
        }

        /// <summary>
        /// 打印状态查询：以 token 为序号检查服务，ReturnCode "0" 为正常，ErrorMessage 为服务的健康状态或错误
        /// </summary>
        public async Task<PrintServiceResult> Status(string token)
        {
            ServiceStatus status = await Service.CheckStatusAsync(new ServiceCheck
            {
                CheckRegion = "local",
                CheckTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                CheckSequenceNumber = token
            });
            // A null status gives null fields. ErrorMessage falls back to HealthStatus when the
            // service sent no error text.
            return new PrintServiceResult { ReturnCode = status?.ReturnCode, ErrorMessage = status?.ErrorMessage ?? status?.HealthStatus };
        }

        /// <summary>
        /// 取件：打印服务以测试方式打印取件单（含 token）为 PDF，返回其下载地址
        /// </summary>
        public Task<PrintServiceResult> Pickup(string token)
        {
            // The token is HTML-encoded in the body but used as-is in the title. The same FileName
            // and A5 portrait page go with every request.
            return Service.PrintPdfTestAsync(new HtmlToPdfModel
            {
                FileName = "./printfile/pickup/pickup.pdf",
                InformationTitle = "Pickup " + token,
                PageSize = "A5",
                Landscape = false,
                HtmlBody = "<h1>Pickup</h1><p>" + System.Net.WebUtility.HtmlEncode(token) + "</p><p>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</p>"
            });
        }

        /// <summary>
        /// 下载打印结果（DownloadURL 的文件）；结果不成功时抛出异常，带服务的错误说明
        /// </summary>
        public async Task<byte[]> Download(PrintServiceResult result)
        {
            // Any result without ReturnCode "0" and a DownloadURL throws, with the service's
            // ErrorMessage, or "no result" when result is null.
            if (result == null || result.ReturnCode != "0" || string.IsNullOrEmpty(result.DownloadURL))
                throw new InvalidOperationException("print service: " + (result?.ErrorMessage ?? "no result"));
            return await _httpClientFactory.CreateClient().GetByteArrayAsync(result.DownloadURL);
        }
    }
}
