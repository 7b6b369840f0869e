/*
 * Allows deletion only of a bare file name with no directory part and no "..", whose lowercased
 * extension is not an entry of the pipe-separated deny list.
 */
using Brasator.FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 文件操作的安全检查
    /// </summary>
    public static class SecurityFile
    {
        /// <summary>
        /// 是否允许删除该文件：只是文件名（不带路径），且扩展名不在禁止列表 FileNameFilter.FileDenyExt 中
        /// </summary>
        public static bool FileAllowDelete(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName != Path.GetFileName(fileName) || fileName.Contains(".."))
            {
                return false;
            }
            string strExt = Path.GetExtension(fileName).ToLowerInvariant();
            // Pipes on both sides force a whole-entry match, so ".as" does not match ".asp".
            return !("|" + FileNameFilter.FileDenyExt + "|").Contains("|" + strExt + "|");
        }
    }
}
