/*
 * Cleans a list of attachment ids before use.
 */
using System.Text.RegularExpressions;

namespace ExpressOA.Code
{
    /// <summary>
    /// 附件编号的处理
    /// </summary>
    public static class AttachmentCtrl
    {
        /// <summary>
        /// 去掉空白与重复的编号；strAttachmentIDFlag 时只留字母、数字与连字符构成的编号
        /// </summary>
        public static string[] ExpressOAArrFilter(string[] arrIds, bool strAttachmentIDFlag)
        {
            // A null array gives an empty one. Ids are trimmed, empties dropped and duplicates
            // removed case-sensitively, keeping first-seen order. With the flag, only ASCII
            // letters, digits and hyphens pass: [" a1 ", "a1", "x_y", ""] gives ["a1"], and ["a1",
            // "x_y"] without the flag.
            return (arrIds ?? Array.Empty<string>()).Select(id => id.Trim()).Where(id => id != "" && (!strAttachmentIDFlag || Regex.IsMatch(id, "^[A-Za-z0-9-]+$"))).Distinct().ToArray();
        }
    }
}
