namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 多个 HTML 合为一个 PDF 的结果（各项见 HtmlConvertResult）
    /// </summary>
    public class MultiHtmlToPdfResult : HtmlConvertResult
    {
    }
}
