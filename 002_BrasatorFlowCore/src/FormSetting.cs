using System.Dynamic;
using System.Xml.Serialization;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Print and export settings for one form. Page sizes, margins and the page number template and
    /// position are free strings, with no format checked here. Bools default to false, so a new
    /// instance prints portrait, with no DOCX page breaks and no PDF document properties.
    /// </summary>
    public class FormSetting
    {
        /// <summary>
        /// 横向打印
        /// </summary>
        public bool LandscapePrint { get; set; }

        /// <summary>
        /// 表格边框颜色
        /// </summary>
        public string TableBorderColor { get; set; }

        /// <summary>
        /// 列表边框颜色
        /// </summary>
        public string TableBorderListViewColor { get; set; }

        /// <summary>
        /// 文档大小
        /// </summary>
        public string DocxPageSize { get; set; }

        /// <summary>
        /// 页边距
        /// </summary>
        public string DocxMargins { get; set; }

        /// <summary>
        /// 允许分页
        /// </summary>
        public bool DocxPageBreak { get; set; }

        /// <summary>
        /// 文档属性
        /// </summary>
        public bool PdfDocumentProperty { get; set; }

        /// <summary>
        /// 纸张大小
        /// </summary>
        public string PdfPageSize { get; set; }

        /// <summary>
        /// 页边距
        /// </summary>
        public string PdfMargins { get; set; }

        /// <summary>
        /// 页码模板
        /// </summary>
        public string PdfPageNumberTemplate { get; set; }

        /// <summary>
        /// 页码位置
        /// </summary>
        public string PdfPageNumberPosition { get; set; }
    }
}
