/*
 * Checks a title for emptiness, length and forbidden characters.
 */
namespace ExpressOA.BusinessRules
{
    /// <summary>
    /// 文字检查
    /// </summary>
    public static class TextValidation
    {
        /// <summary>
        /// 标题：必填，最多 200 字，不含控制字符与尖括号；intRequired 为 0 时可空
        /// </summary>
        public static bool ValidateTitle(string strTitle, int intRequired)
        {
            // Null, empty or whitespace-only titles pass only when intRequired is 0; any other
            // value makes the title required.
            if (string.IsNullOrWhiteSpace(strTitle))
                return intRequired == 0;
            // The length is counted in UTF-16 code units. Tabs and line breaks count as control
            // characters, so multi-line titles fail.
            return strTitle.Length <= 200 && !strTitle.Any(c => char.IsControl(c) || c == '<' || c == '>');
        }
    }
}
