namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// HTML 转 Word 的结果（各项见 HtmlConvertResult）
    /// </summary>
    public class HtmlToDocxResult : HtmlConvertResult
    {
    }
}
