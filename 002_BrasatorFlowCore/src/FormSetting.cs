/*
 * Holds a form's print, Docx and Pdf export settings and round-trips them through XML with
 * XmlSerializer. Margins are kept as one string, either a preset option or four comma-separated
 * custom values. JoinMargins builds that string and SplitMargins unpacks it into five fields.
 * FromXml falls back to default settings on blank or unreadable input.
 */
using System;
using System.Dynamic;
using System.Xml.Serialization;

namespace Brasator.FlowCore
{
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

        /// <summary>
        /// 纸张大小的选项
        /// </summary>
        public static readonly string[] PageSizes = { "A5", "A4", "A3", "Letter", "Legal", "Tabloid", "Ledger" };

        /// <summary>
        /// 页边距的保存值：选项 custom 时为自定义的 "上,下,左,右"（厘米），否则为选项本身
        /// </summary>
        public static string JoinMargins(string strMargins, string strTop, string strBottom, string strLeft, string strRight)
        {
            // Example: custom with " 1 ", "2", "1.5", "1.5" gives "1,2,1.5,1.5", and a null part
            // leaves an empty slot. Any other option is returned as is, so the four custom values
            // are dropped.
            return strMargins == "custom" ? string.Join(",", strTop?.Trim(), strBottom?.Trim(), strLeft?.Trim(), strRight?.Trim()) : strMargins;
        }

        /// <summary>
        /// 页边距的保存值分为选项与上、下、左、右（非自定义时为空）五项
        /// </summary>
        public static string[] SplitMargins(string strValue)
        {
            // Null is split as an empty string, giving one element instead of throwing.
            string[] arrMargin = (strValue ?? "").Split(',');
            // Only exactly four parts count as custom, so "1,2,1.5,1.5" gives custom, 1, 2, 1.5,
            // 1.5. Any other value comes back in the first slot, null included, followed by four
            // empty strings.
            return arrMargin.Length == 4 ? new[] { "custom", arrMargin[0], arrMargin[1], arrMargin[2], arrMargin[3] } : new[] { strValue, "", "", "", "" };
        }

        /// <summary>
        /// 保存到表单（org_flow_form.form_setting）的 XML
        /// </summary>
        public string ToXml()
        {
            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            {
                // Only public read/write properties are written; the static PageSizes array is
                // not.
                new XmlSerializer(typeof(FormSetting)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// 读出表单保存的设置；没有或不是设置的 XML 时为缺省设置
        /// </summary>
        public static FormSetting FromXml(string xml)
        {
            // Blank input gives defaults: false flags and null strings.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new FormSetting();
            }
            try
            {
                using (System.IO.StringReader reader = new System.IO.StringReader(xml))
                {
                    return (FormSetting)new XmlSerializer(typeof(FormSetting)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports malformed XML or a foreign root element as
                // InvalidOperationException, so those also give defaults; other exceptions still
                // propagate.
                return new FormSetting();
            }
        }
    }
}
