/*
 * Works on stored HTML form templates with regular expressions. Parse lists the named controls for
 * field pickers, and Fill rewrites a template for the handling page by putting in saved values and
 * marking fields that cannot be edited. Options and FormsOfFlow feed the pickers for a flow's
 * three forms. Join and Section write and read the stored field lists, whose section index matches
 * the array position from FormsOfFlow.
 */
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace ExpressOA.Code
{
    /// <summary>
    /// 流程表单 1-3 的字段与字段列表。字段取自表单模型中带 name 属性的控件（input、select、textarea、img 等），
    /// 名称取其 title 属性（没有时为 name）。三个表单的字段列表保存为以“|”连接的三段，每段前后带逗号：",DATA_1,DATA_2,|,|,"
    /// </summary>
    public static class FlowFormItems
    {
        /// <summary>
        /// Matches opening tags only, so the text between a textarea's tags is never examined.
        /// </summary>
        private static readonly Regex ControlTag = new Regex(@"<(input|select|textarea|img|button)\b[^>]*>", RegexOptions.IgnoreCase);

        private static string Attribute(string tag, string name)
        {
            // Only quoted values are read, and an unquoted attribute gives an empty string. Values
            // are HTML-decoded, e.g. title="A &amp; B" gives A & B.
            Match match = Regex.Match(tag, @"\b" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value) : "";
        }

        /// <summary>
        /// 表单模型中的字段（Code 为 name，Name 为 title），不重复，按出现的顺序
        /// </summary>
        public static List<ListboxItem> Parse(string strFormModel)
        {
            List<ListboxItem> listItem = new List<ListboxItem>();
            foreach (Match match in ControlTag.Matches(strFormModel ?? ""))
            {
                string strCode = Attribute(match.Value, "name");
                // A repeated name, such as a radio group, keeps only the first control's title.
                if (strCode != "" && !listItem.Any(item => item.Code == strCode))
                {
                    string strName = Attribute(match.Value, "title");
                    listItem.Add(new ListboxItem { Code = strCode, Name = strName == "" ? strCode : strName });
                }
            }
            return listItem;
        }

        /// <summary>
        /// 办理页面的表单：各字段填入工作数据（values：字段名 -> 值）；可编辑字段（editable）之外的字段只读，隐藏字段（hidden）不显示
        /// </summary>
        public static string Fill(string strFormModel, System.Collections.Hashtable values, ICollection<string> editable, ICollection<string> hidden)
        {
            // Textareas are handled first, then selects, then inputs, and each later pass works on
            // the previous output. A textarea's content is always replaced, and becomes empty when
            // values lacks the field, because the missing entry converts to an empty string.
            string strHtml = Regex.Replace(strFormModel ?? "", @"<textarea\b([^>]*)>(.*?)</textarea>", match =>
            {
                string strName = Attribute(match.Value, "name");
                if (strName == "")
                    return match.Value;
                // A hidden field is removed entirely, tag and content, so the page does not
                // contain it at all.
                if (hidden.Contains(strName))
                    return "";
                return "<textarea" + ReadOnly(match.Groups[1].Value, strName, editable) + ">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(values[strName]) ?? "") + "</textarea>";
            }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strHtml = Regex.Replace(strHtml, @"<select\b([^>]*)>(.*?)</select>", match =>
            {
                string strName = Attribute(match.Value, "name");
                if (strName == "")
                    return match.Value;
                if (hidden.Contains(strName))
                    return "";
                string strValue = values.ContainsKey(strName) ? Convert.ToString(values[strName]) : null;
                string strOptions = Regex.Replace(match.Groups[2].Value, @"<option\b([^>]*)>([^<]*)", option =>
                {
                    // Every existing selected mark is stripped, and then only the option equal to
                    // the stored value is marked; with no stored value no option stays selected.
                    string strOption = Regex.Replace(option.Groups[1].Value, @"\sselected(=(""[^""]*""|'[^']*'))?", "", RegexOptions.IgnoreCase);
                    // An option without a value attribute is matched on its trimmed text, which is
                    // what a browser submits for it.
                    string strOptionValue = Regex.IsMatch(option.Groups[1].Value, @"\bvalue\s*=", RegexOptions.IgnoreCase) ? Attribute(option.Value, "value") : option.Groups[2].Value.Trim();
                    return "<option" + strOption + (strValue != null && strOptionValue == strValue ? " selected=\"selected\"" : "") + ">" + option.Groups[2].Value;
                }, RegexOptions.IgnoreCase);
                // Selects get disabled rather than readonly, and browsers do not submit disabled
                // controls.
                return "<select" + ReadOnly(match.Groups[1].Value, strName, editable, "disabled") + ">" + strOptions + "</select>";
            }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return Regex.Replace(strHtml, @"<input\b([^>]*?)\s*/?>", match =>
            {
                string strName = Attribute(match.Value, "name");
                if (strName == "")
                    return match.Value;
                if (hidden.Contains(strName))
                    return "";
                string strType = Attribute(match.Value, "type").ToLowerInvariant();
                string strAttributes = match.Groups[1].Value;
                string strValue = values.ContainsKey(strName) ? Convert.ToString(values[strName]) : null;
                if (strType == "checkbox" || strType == "radio")
                {
                    strAttributes = Regex.Replace(strAttributes, @"\schecked(=(""[^""]*""|'[^']*'))?", "", RegexOptions.IgnoreCase);
                    string strOwn = Attribute(match.Value, "value");
                    // Example: value="A" is checked when the stored value is "A" and unchecked for
                    // "B"; an input with no value of its own matches "on", the browser's default
                    // value for such a checkbox.
                    if (strValue != null && (strValue == strOwn || (strOwn == "" && strValue == "on")))
                        strAttributes += " checked=\"checked\"";
                    return "<input" + ReadOnly(strAttributes, strName, editable, "disabled") + " />";
                }
                // The template's value attribute stays when values lacks the field; otherwise it
                // is replaced by the encoded stored value.
                if (strValue != null)
                    strAttributes = Regex.Replace(strAttributes, @"\svalue\s*=\s*(""[^""]*""|'[^']*')", "", RegexOptions.IgnoreCase) + " value=\"" + System.Net.WebUtility.HtmlEncode(strValue) + "\"";
                // Any self-closing slash lies outside the captured attributes, so every input is
                // written back ending in " />".
                return "<input" + ReadOnly(strAttributes, strName, editable) + " />";
            }, RegexOptions.IgnoreCase);
        }

        private static string ReadOnly(string strAttributes, string strName, ICollection<string> editable, string strFlag = "readonly")
        {
            // Example: a DATA_2 field that is not editable gets its attributes plus
            // readonly="readonly".
            return editable.Contains(strName) ? strAttributes : strAttributes + " " + strFlag + "=\"" + strFlag + "\"";
        }

        /// <summary>
        /// 流程的表单 1-3（未设的表单为 null）
        /// </summary>
        public static FlowFormData[] FormsOfFlow(int intFlowId)
        {
            FlowFormData form = null, form2 = null, form3 = null;
            FlowFormDao.GetFormModelByFlowId(intFlowId, ref form, ref form2, ref form3);
            return new[] { form, form2, form3 };
        }

        /// <summary>
        /// 表单的字段选项，已选的字段（selected）打勾；表单为 null 时没有选项
        /// </summary>
        public static List<SelectListItem> Options(FlowFormData form, IEnumerable<string> selected)
        {
            HashSet<string> setSelected = new HashSet<string>(selected ?? Array.Empty<string>());
            // A null form is parsed as an empty template, so it yields no options.
            return Parse(form?.FormModel).Select(item => new SelectListItem(item.Name, item.Code, setSelected.Contains(item.Code))).ToList();
        }

        /// <summary>
        /// 三个表单的字段列表连成保存的格式
        /// </summary>
        public static string Join(params IEnumerable<string>[] lists)
        {
            // Trace: ([DATA_1, DATA_2], [], null) gives ",DATA_1,DATA_2,", ",," and ",,", which
            // join as ",DATA_1,DATA_2,|,,|,,", and the replace turns that into
            // ",DATA_1,DATA_2,|,|,". Blank items are skipped first, so ",," arises only from an
            // empty list.
            return string.Join("|", lists.Select(list => "," + string.Join(",", (list ?? Array.Empty<string>()).Where(item => !string.IsNullOrWhiteSpace(item))) + ","))
                .Replace(",,", ",");
        }

        /// <summary>
        /// 保存的字段列表中第 index 个表单（0-2）的字段
        /// </summary>
        public static List<string> Section(string strValue, int index)
        {
            string[] arrSection = (strValue ?? "").Split('|');
            // Example: section 0 of ",DATA_1,DATA_2,|,|," is DATA_1 and DATA_2, section 1 is
            // empty, and an index past the end gives an empty list; a negative index throws.
            return index < arrSection.Length ? arrSection[index].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
        }
    }
}
