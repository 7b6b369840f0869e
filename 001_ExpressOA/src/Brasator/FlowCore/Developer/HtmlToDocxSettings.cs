using Brasator.PrintService.Models;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// HTML 转 Word（docx）的请求：页面、页边距与 HtmlSource（同打印服务的 HtmlToDocxModel）
    /// </summary>
    public class HtmlToDocxSettings : HtmlToDocxModel
    {
    }
}
