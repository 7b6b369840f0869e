using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using ExpressOA.Code;
using ExpressOA.Base;
using Brasator.Print;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Brasator.PrintService.Models;
using System.Net.Http.Json;

namespace ExpressOA.Pages.flow.config.option
{
    /// <summary>
    /// Queries the print service for queue counts and returns them as plain text rather than a
    /// rendered page.
    /// </summary>
    [Authorize]
    public class print_statusModel : PageModel
    {
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// The localizer is typed to print_testModel, so it reads that page's resource strings, not
        /// this one's.
        /// </summary>
        private readonly IStringLocalizer<print_testModel> _stringLocalizer;

        public print_statusModel(System.Net.Http.IHttpClientFactory httpClientFactory, IStringLocalizer<print_testModel> stringLocalizer)
        {
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        public async Task<ActionResult> OnGetAsync()
        {
            // Clients from the factory share pooled handlers, so creating one per request avoids
            // socket exhaustion.
            var httpClient = _httpClientFactory.CreateClient();
            // The URL is assembled from PrintServiceInfo's scheme, host, proxy port and status
            // path. A non-success status or a connection failure throws instead of returning null.
            var serviceStatus = await httpClient.GetFromJsonAsync<ServiceStatus>(new Uri($"{PrintServiceInfo._prefix}://{PrintServiceInfo._host}:{PrintServiceInfo._proxyPort}{PrintServiceInfo._apiStatus}"));
            // Null here means the service answered with a JSON null body.
            if (serviceStatus == null)
            {
                return Content($"打印服务状态查询失败！");
            }
            return Content($"打印项目总数：{serviceStatus.TotalCount}，等待中：{serviceStatus.PendingCount}，打印中：{serviceStatus.PrintingCount}");
        }
    }
}
