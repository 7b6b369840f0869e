/*
 * Collects page and document settings in Options, then converts an HTML string to PDF bytes by
 * sending an HtmlToPdfModel to the print service and downloading the result. Options must be set
 * before ConvertHtmlString, which reads them on each call. The conversion must run inside a
 * request, because the HTTP client factory comes from the current request's services.
 */
using System.Net.Http;
using Brasator.PrintService;
using Brasator.PrintService.Models;

namespace ExpressOA.Code
{
    /// <summary>
    /// HTML 转 PDF：经打印服务（Brasator.PrintService.PrintServiceClient 的 ConvertHtmlToPdfAsync）转换后取回 PDF
    /// </summary>
    public class HTMLConverter
    {
        /// <summary>
        /// 渲染引擎（打印服务只有一种，值仅作记录）
        /// </summary>
        public enum HtmlRenderingEngine
        {
            WebKit
        }

        /// <summary>
        /// PDF 页面设置（边距单位：点）
        /// </summary>
        public class HtmlToPdfDocumentOptions
        {
            public bool ShowHeader { get; set; }
            public float LeftMargin { get; set; }
            public float RightMargin { get; set; }
            public float TopMargin { get; set; }
            public float BottomMargin { get; set; }
        }

        /// <summary>
        /// PDF 文档属性
        /// </summary>
        public class HtmlToPdfDocumentInformation
        {
            public string Title { get; set; }
            public string Author { get; set; }
            public string Subject { get; set; }
            public string Keywords { get; set; }
        }

        /// <summary>
        /// 转换选项
        /// </summary>
        public class ConverterOptions
        {
            /// <summary>
            /// Both option objects are created once and have no setters, so callers change their
            /// properties in place.
            /// </summary>
            public HtmlToPdfDocumentOptions PdfDocumentOptions { get; } = new HtmlToPdfDocumentOptions();
            public HtmlToPdfDocumentInformation PdfDocumentInformation { get; } = new HtmlToPdfDocumentInformation();
        }

        public HtmlRenderingEngine RenderingEngine { get; }

        public ConverterOptions Options { get; } = new ConverterOptions();

        public HTMLConverter(HtmlRenderingEngine renderingEngine)
        {
            RenderingEngine = renderingEngine;
        }

        /// <summary>
        /// HTML 文本转为 PDF（A4 纵向）；页眉显示时以标题为页眉
        /// </summary>
        public byte[] ConvertHtmlString(string html)
        {
            // Context.HttpContext must be non-null here, so outside a request this line throws.
            IHttpClientFactory httpClientFactory = Context.HttpContext.RequestServices.GetRequiredService<IHttpClientFactory>();
            PrintServiceClient client = new PrintServiceClient(httpClientFactory);
            // Page size and orientation are fixed to A4 portrait, and margins pass through
            // unchanged; the header is the HTML-encoded title (an empty div when Title is null),
            // and there is no header when ShowHeader is false.
            HtmlToPdfModel model = new HtmlToPdfModel
            {
                FileName = "./printfile/html/converted.pdf",
                InformationTitle = Options.PdfDocumentInformation.Title,
                InformationAuthor = Options.PdfDocumentInformation.Author,
                InformationSubject = Options.PdfDocumentInformation.Subject,
                InformationKeywords = Options.PdfDocumentInformation.Keywords,
                PageSize = "A4",
                Landscape = false,
                MarginLeft = Options.PdfDocumentOptions.LeftMargin,
                MarginRight = Options.PdfDocumentOptions.RightMargin,
                MarginTop = Options.PdfDocumentOptions.TopMargin,
                MarginBottom = Options.PdfDocumentOptions.BottomMargin,
                HtmlHeader = Options.PdfDocumentOptions.ShowHeader ? "<div>" + System.Net.WebUtility.HtmlEncode(Options.PdfDocumentInformation.Title ?? "") + "</div>" : null,
                HtmlBody = html
            };
            // Both calls block on their tasks, and GetResult rethrows the task's own exception
            // rather than an AggregateException; Download fetches the PDF bytes that the service
            // produced for result.
            PrintServiceResult result = client.Service.ConvertHtmlToPdfAsync(model).GetAwaiter().GetResult();
            return client.Download(result).GetAwaiter().GetResult();
        }
    }
}
