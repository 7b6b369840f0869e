using Brasator.PrintService.Models;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// HTML 转 PDF 的请求：页面、页边距、页眉页脚与 HTML（同打印服务的 HtmlToPdfModel）
    /// </summary>
    public class HtmlToPdfSettings : HtmlToPdfModel
    {
    }
}
