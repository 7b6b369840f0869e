/*
 * Produces Word (docx) output for forms with the Open XML SDK. RenderFormGridDataToWordFormat
 * builds read-only HTML from the form model by replacing each control with its value.
 * HtmlToWordDocument wraps such HTML as an altChunk that Word converts when it opens the file.
 * OpenWordDocument loads an existing docx from Base64, and ImageNodeVisited lets a handler rename
 * each drawing. SaveToWordFormat gives form tables borders and a caption, and PageSetup reads the
 * page size and margins in points.
 */
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using ExpressFlow.Data;
using Newtonsoft.Json.Linq;
using DocProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ExpressOA
{
    /// <summary>
    /// 表单的只读输出与 Word 文档（docx，经 DocumentFormat.OpenXml）
    /// </summary>
    public static partial class AppFormReadOnly
    {
        /// <summary>
        /// There are three alternatives: a textarea with its content in group 1, a select with its
        /// options in group 2, and an input with no content. Singleline lets .*? span line breaks,
        /// and the lazy match stops at the first closing tag.
        /// </summary>
        private static readonly Regex ControlTag = new Regex(@"<textarea\b[^>]*>(.*?)</textarea>|<select\b[^>]*>(.*?)</select>|<input\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// 打开 Base64 的 Word 文档（docx）以便修改；不是 Word 文档时为 null
        /// </summary>
        public static WordprocessingDocument OpenWordDocument(string strBase64)
        {
            // The returned document reads and writes through this stream, so the stream must
            // outlive the document and is not disposed here.
            MemoryStream stream = new MemoryStream();
            try
            {
                stream.Write(Convert.FromBase64String(strBase64 ?? ""));
                // Opened as editable so callers can change parts; the changes go to the memory
                // stream, not back to the Base64 text.
                WordprocessingDocument document = WordprocessingDocument.Open(stream, true);
                // A package with no main part, document or body is closed, and null is returned
                // just as for undecodable input.
                if (document.MainDocumentPart?.Document?.Body != null)
                {
                    return document;
                }
                document.Dispose();
            }
            catch (Exception ex) when (ex is FormatException or FileFormatException or InvalidDataException or OpenXmlPackageException)
            {
            }
            return null;
        }

        /// <summary>
        /// 为文档中的每张图片调用 handler，图片以它给出的 Uri 命名
        /// </summary>
        public static void ImageNodeVisited(WordprocessingDocument document, EventHandler<ImageNodeVisitedEventArgs> handler)
        {
            // Each DocProperties element describes one drawing. Its Name is passed to the handler
            // as Uri, with the document as sender, and whatever the handler leaves in Uri is
            // written back, so setting args.Uri renames the image.
            foreach (DocProperties properties in document.MainDocumentPart.Document.Descendants<DocProperties>())
            {
                ImageNodeVisitedEventArgs args = new ImageNodeVisitedEventArgs { Uri = properties.Name?.Value };
                handler(document, args);
                properties.Name = args.Uri;
            }
        }

        /// <summary>
        /// 表单的格式存入 Word：表格（表单的网格）没有边框时加上单线边框，并以 tag 为其标题
        /// </summary>
        public static void SaveToWordFormat(OpenXmlElement bodyItem, string tag)
        {
            // Anything other than a table is left untouched.
            if (bodyItem is not W.Table table)
            {
                return;
            }
            // In Open XML, tblPr must be the table's first child, so a missing one is prepended
            // instead of appended.
            W.TableProperties properties = table.GetFirstChild<W.TableProperties>() ?? table.PrependChild(new W.TableProperties());
            // Existing borders are kept. Border size is in eighths of a point, so 4 gives
            // half-point single lines on all outer and inner edges.
            properties.TableBorders ??= new W.TableBorders(
                new W.TopBorder { Val = W.BorderValues.Single, Size = 4U }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4U },
                new W.BottomBorder { Val = W.BorderValues.Single, Size = 4U }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4U },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4U }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4U });
            // An existing caption is also kept, so the tag is set only on tables that have no
            // caption yet.
            properties.TableCaption ??= new W.TableCaption { Val = tag };
        }

        /// <summary>
        /// 文档第一节的页面设置（磅）；没有设置时为 A4、边距 72 磅
        /// </summary>
        public static WPageSetup PageSetup(WordprocessingDocument document)
        {
            // Only the first section properties in body order are read. A document without them
            // falls back entirely to the defaults.
            W.SectionProperties section = document.MainDocumentPart.Document.Body.Descendants<W.SectionProperties>().FirstOrDefault();
            W.PageSize size = section?.GetFirstChild<W.PageSize>();
            W.PageMargin margin = section?.GetFirstChild<W.PageMargin>();
            // Word stores these values in twentieths of a point, so dividing by 20 gives points.
            // The defaults 11906 × 16838 are A4 (595.3 × 841.9 pt), and 1440 is one inch, or 72
            // pt.
            return new WPageSetup
            {
                PageSize = new SizeF((size?.Width?.Value ?? 11906U) / 20f, (size?.Height?.Value ?? 16838U) / 20f),
                Margins = new WPageMargins
                {
                    Left = (margin?.Left?.Value ?? 1440U) / 20f, Right = (margin?.Right?.Value ?? 1440U) / 20f,
                    Top = (margin?.Top?.Value ?? 1440) / 20f, Bottom = (margin?.Bottom?.Value ?? 1440) / 20f
                }
            };
        }

        /// <summary>
        /// 以 HTML 为内容的 Word 文档（HTML 作为 altChunk 放入，Word 打开时转换）
        /// </summary>
        public static WordprocessingDocument HtmlToWordDocument(string strHtml)
        {
            // The MemoryStream backs the whole package and belongs to the returned document, which
            // the caller must dispose.
            WordprocessingDocument document = WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document);
            MainDocumentPart mainPart = document.AddMainDocumentPart();
            mainPart.Document = new W.Document(new W.Body());
            // The part id "expressformHtml" is what the AltChunk element refers to, so the two
            // strings must match.
            AlternativeFormatImportPart chunkPart = mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, "expressformHtml");
            using (Stream stream = chunkPart.GetStream())
            {
                // The HTML is written as UTF-8, which agrees with the utf-8 meta charset that
                // RenderFormGridDataToWordFormat writes.
                stream.Write(Encoding.UTF8.GetBytes(strHtml));
            }
            // Only one chunk is added, so the body holds nothing but the imported HTML.
            mainPart.Document.Body.Append(new W.AltChunk { Id = "expressformHtml" });
            return document;
        }

        /// <summary>
        /// 表单的只读 HTML（供 Word 使用）：控件换成其内容，即表单数据中的值，没有时为控件本身的值
        /// </summary>
        public static string RenderFormGridDataToWordFormat(WFFormRecord wfFormRecord)
        {
            // Blank data is treated as an empty object; invalid JSON makes JObject.Parse throw.
            JObject itemData = string.IsNullOrWhiteSpace(wfFormRecord.ExtendedItemData) ? new JObject() : JObject.Parse(wfFormRecord.ExtendedItemData);
            // A null design or model renders as an empty form body.
            string strModel = ControlTag.Replace(wfFormRecord.FormDesignRecord?.FormModel ?? "", match =>
            {
                // Attribute reads only the opening tag, so text inside a textarea cannot be
                // mistaken for its name.
                string strName = Attribute(match.Value, "name");
                // The value saved in the form data under the control's name comes first. Failing
                // that, a textarea uses its text, a select its selected option, and an input its
                // value attribute. Example: <input name="a" value="x"> renders "y" when the data
                // is {"a":"y"}, and "x" when there is no "a" key.
                string strValue = itemData[strName]?.ToString()
                    ?? (match.Groups[1].Success ? WebUtility.HtmlDecode(match.Groups[1].Value)
                    : match.Groups[2].Success ? SelectedOption(match.Groups[2].Value)
                    : Attribute(match.Value, "value"));
                // The whole control tag, a select's options included, is replaced by encoded text,
                // so values in the form data cannot add markup to the output.
                return WebUtility.HtmlEncode(strValue);
            });
            // FormCssDocx goes into the style element as is, and a null design leaves the style
            // empty. The wrapping div carries the EXPRESSFORM_HTML_TAG class.
            return "<html><head><meta charset=\"utf-8\" /><style>" + wfFormRecord.FormDesignRecord?.FormCssDocx + "</style></head><body><div class=\""
                + AppConst.EXPRESSFORM_HTML_TAG + "\">" + strModel + "</div></body></html>";
        }

        private static string Attribute(string strTag, string strName)
        {
            // The search covers only the text up to the first '>', which keeps it inside the
            // opening tag. A tag with no '>' gives IndexOf −1 and length 0, so an empty string is
            // searched and "" is returned.
            Match match = Regex.Match(strTag.Substring(0, strTag.IndexOf('>') + 1), @"\b" + strName + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value) : "";
        }

        /// <summary>
        /// 选中的选项（没有时为空）的文字
        /// </summary>
        private static string SelectedOption(string strOptions)
        {
            // Takes the first option whose tag contains the word selected, then trims and decodes
            // its text. When no option is selected, the result is an empty string.
            Match match = Regex.Match(strOptions, @"<option\b[^>]*\bselected\b[^>]*>(.*?)</option>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : "";
        }
    }

    /// <summary>
    /// 文档中的一张图片：Uri 为它的名称
    /// </summary>
    public class ImageNodeVisitedEventArgs : EventArgs
    {
        public string Uri { get; set; }
    }

    /// <summary>
    /// Word 文档的页面设置（磅）
    /// </summary>
    public class WPageSetup
    {
        public SizeF PageSize { get; set; }

        public WPageMargins Margins { get; set; }
    }

    /// <summary>
    /// 页边距（磅）
    /// </summary>
    public class WPageMargins
    {
        public float Left { get; set; }

        public float Right { get; set; }

        public float Top { get; set; }

        public float Bottom { get; set; }
    }
}
