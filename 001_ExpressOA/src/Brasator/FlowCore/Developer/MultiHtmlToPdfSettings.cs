using Brasator.PrintService.Models;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 多个 HTML 合为一个 PDF 的请求：MultiHtmlToPdfList 各项一份 HTML（同打印服务的 MultiHtmlToPdfModel）
    /// </summary>
    public class MultiHtmlToPdfSettings : MultiHtmlToPdfModel
    {
    }
}
