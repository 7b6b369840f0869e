/*
 * Maps raw attachment values to display forms: a secrecy code becomes its Chinese level name, and
 * a file extension becomes an icon image path.
 */
namespace ExpressOA.Business
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public static class basepublicClass
    {
        /// <summary>
        /// 附件密级：1 或空为“普通”，2 为“中”，3 为“高”（也接受中文名称）
        /// </summary>
        public static string AttachmentSecretType(string attachSecret)
        {
            // Trimmed, and null becomes "", so " 2 " matches the "2" case.
            switch ((attachSecret ?? "").Trim())
            {
                case "2":
                case "中":
                    return "中";
                case "3":
                case "高":
                    return "高";
                // Everything else, including "1", "" and unknown codes, shows as the normal level.
                default:
                    return "普通";
            }
        }

        /// <summary>
        /// 文件类型图标的路径（/images/fileicon/扩展名.gif）
        /// </summary>
        public static string getFileIconPath(string ext)
        {
            // Lower-cased, and only letters and digits are kept, so ".PDF" becomes "pdf".
            string strExt = new string((ext ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
            // An empty result, such as from null or ".", uses file.gif; ".PDF" gives
            // /images/fileicon/pdf.gif.
            return "/images/fileicon/" + (strExt == "" ? "file" : strExt) + ".gif";
        }
    }
}
