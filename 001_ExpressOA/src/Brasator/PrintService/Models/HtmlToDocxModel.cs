using System.Web;

namespace Brasator.PrintService.Models
{
    /// <summary>
    /// Request body for converting HTML to a Word file. The defaults give an A4 page that is
    /// landscape unless Landscape is set to false, with all four margins at zero. FileName and
    /// HtmlSource have no default and stay null unless the caller sets them.
    /// </summary>
    public class HtmlToDocxModel
    {
        /// <summary>
        /// HTML生成的目标docx文件文存储于服务器的路径，包含文件名
        /// 例如：./printfile/html1/word/convertedFile.docx
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 纸张大小
        /// </summary>
        public string PageSize { get; set; } = "A4";

        /// <summary>
        /// 纸张方向，是否为横版
        /// </summary>
        public bool Landscape { get; set; } = true;

        /// <summary>
        /// 纸张上边距
        /// </summary>
        public float MarginTop { get; set; } = 0;

        /// <summary>
        /// 纸张左边距
        /// </summary>
        public float MarginLeft { get; set; } = 0;

        /// <summary>
        /// 纸张右边距
        /// </summary>
        public float MarginRight { get; set; } = 0;

        /// <summary>
        /// 纸张下边距
        /// </summary>
        public float MarginBottom { get; set; } = 0;

        /// <summary>
        /// 要转换的HTML内容
        /// </summary>
        public string HtmlSource { get; set; }
    }
}
