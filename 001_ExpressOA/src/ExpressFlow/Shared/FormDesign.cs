/*
 * Finds form controls in the HTML form model of a FlowFormData by scanning tags with regular
 * expressions instead of parsing the HTML. GetItemTag picks the first control whose name attribute
 * equals the item id. GetFormItemType reads that tag's data-type into an EFormItemType value, and
 * GetItemDataName turns the type into the key under which the control's value is stored in the
 * form's JSON data. GetItemFromRecord returns either the model itself or one entry of the JSON
 * form settings.
 */
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA;

namespace ExpressFlow.Shared
{
    /// <summary>
    /// 表单设计（FlowFormData 的表单模型）中的控件
    /// </summary>
    public static class FormDesign
    {
        /// <summary>
        /// Matches only the opening tag of input, select, textarea, img and button elements; \b
        /// keeps longer tag names such as "inputs" from matching.
        /// </summary>
        private static readonly Regex ControlTag = new Regex(@"<(input|select|textarea|img|button)\b[^>]*>", RegexOptions.IgnoreCase);

        private static string Attribute(string tag, string name)
        {
            // The value may be double- or single-quoted: group 2 holds a double-quoted value and
            // group 3 a single-quoted one. An unquoted or missing attribute gives "".
            Match match = Regex.Match(tag, @"\b" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value) : "";
        }

        /// <summary>
        /// 表单模型中名为 itemId 的控件（HTML 标签）；没有时为 null
        /// </summary>
        public static string GetItemTag(FlowFormData formDesignRecord, string itemId)
        {
            // A null record or model scans the empty string and gives null, and an empty itemId
            // also gives null because the filter rejects every tag. When names repeat, the first
            // tag in document order wins.
            return ControlTag.Matches(formDesignRecord?.FormModel ?? "").Select(match => match.Value)
                .FirstOrDefault(tag => !string.IsNullOrEmpty(itemId) && Attribute(tag, "name") == itemId);
        }

        /// <summary>
        /// 控件的类型（EFormItemType）：取其 data-type 属性
        /// </summary>
        public static int GetFormItemType(FlowFormData formDesignRecord, string itemId)
        {
            // A missing tag becomes "" and falls through to Text. The value is lowercased first,
            // so data-type="GeoTagging" gives GeoTagging (4).
            return Attribute(GetItemTag(formDesignRecord, itemId) ?? "", "data-type").ToLowerInvariant() switch
            {
                "image" => EFormItemType.Image,
                "signature" => EFormItemType.Signature,
                "geosignature" => EFormItemType.GeoSignature,
                "geotagging" => EFormItemType.GeoTagging,
                _ => EFormItemType.Text
            };
        }

        /// <summary>
        /// 控件的类型（EFormItemType）
        /// </summary>
        public static int ItemType(this FlowFormData formDesignRecord, string itemId)
        {
            return GetFormItemType(formDesignRecord, itemId);
        }

        /// <summary>
        /// 表单数据（JSON）中控件的值的键：图片为 &lt;控件&gt;_AttachId（上传文件的编号），其余为控件名（签章为签章时间）
        /// </summary>
        public static string GetItemDataName(int type, string itemId)
        {
            // Example: an image control "photo1" stores its value under "photo1_AttachId", while
            // every other type uses the bare id.
            return type == EFormItemType.Image ? itemId + "_AttachId" : itemId;
        }

        /// <summary>
        /// 表单设计的一项：AppConst.EXPRESSFORM_BODY 为表单模型（正文模板），其余取表单设置（JSON）中的该项；没有时为空字符串
        /// </summary>
        public static string GetItemFromRecord(FlowFormData formDesignRecord, string item)
        {
            if (formDesignRecord == null)
            {
                return string.Empty;
            }
            // A null FormModel and a missing setting both become string.Empty, so callers never
            // receive null.
            return item == AppConst.EXPRESSFORM_BODY ? formDesignRecord.FormModel ?? string.Empty : DataHelper.JsonGetValue(formDesignRecord.FormSetting, item) ?? string.Empty;
        }
    }
}
