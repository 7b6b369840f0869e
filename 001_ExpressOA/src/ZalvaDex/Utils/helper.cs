/*
 * Deletes a directory tree, resolving relative paths under wwwroot, and makes short random tokens.
 */
namespace ZalvaDex.Utils
{
    /// <summary>
    /// 文件与字符串工具
    /// </summary>
    public static class helper
    {
        /// <summary>
        /// 删除目录及其内容；相对路径在本地上传根目录下
        /// </summary>
        public static void DelDir(string strDir)
        {
            if (string.IsNullOrWhiteSpace(strDir))
                return;
            // Relative paths resolve under wwwroot of the current directory, so "upload/tmp"
            // becomes <cwd>/wwwroot/upload/tmp.
            string strPath = Path.IsPathRooted(strDir) ? strDir : Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", strDir);
            // A missing directory is skipped. An existing one is deleted recursively.
            if (Directory.Exists(strPath))
                Directory.Delete(strPath, true);
        }

        /// <summary>
        /// 随机字符串（16 位小写字母与数字）
        /// </summary>
        public static string GetRandomString()
        {
            // The GUID's "N" form has 32 lowercase hex digits, and this keeps the first 16.
            return Guid.NewGuid().ToString("N")[..16];
        }
    }
}
