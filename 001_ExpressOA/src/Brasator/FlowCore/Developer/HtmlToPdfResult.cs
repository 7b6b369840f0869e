namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// HTML 转 PDF 的结果（各项见 HtmlConvertResult）
    /// </summary>
    public class HtmlToPdfResult : HtmlConvertResult
    {
    }
}
