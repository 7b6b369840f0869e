namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// HTML 转换（转 Word、转 PDF、多个 HTML 合为一个 PDF）的结果：ReturnCode "01" 成功、"02" 失败（ErrorMessage 为原因）；生成的文件存为附件 ReturnAttachId（文件名 ReturnFileName），
    /// PreSignedDownloadUrl / PreSignedPreviewUrl 为限时的下载与预览地址
    /// </summary>
    public class HtmlConvertResult
    {
        public string ReturnCode { get; set; }

        public string ReturnAttachId { get; set; }

        public string ReturnFileName { get; set; }

        public string ErrorMessage { get; set; }

        public string PreSignedDownloadUrl { get; set; }

        public string PreSignedPreviewUrl { get; set; }

        public string TotalMilliseconds { get; set; }
    }
}
