/*
 * Filesystem helpers for name cleaning, existence checks and recursive copy or move; MoveDir is
 * CopyDir followed by deleting the source tree.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 文件与目录
    /// </summary>
    public static class MyIO
    {
        /// <summary>
        /// 安全文件名：去掉路径与文件名中不允许的字符
        /// </summary>
        public static string SafeFileName(string fileName)
        {
            // Backslashes become slashes first so Windows-style paths lose their folders on any
            // OS; for example, "C:\dir\a?b.txt" ends as "ab.txt".
            string name = Path.GetFileName((fileName ?? "").Replace('\\', '/'));
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }))
                name = name.Replace(c.ToString(), "");
            // Surrounding spaces and dots are removed, so ".." becomes "".
            return name.Trim().Trim('.');
        }

        /// <summary>
        /// 目录是否存在
        /// </summary>
        public static bool IsDirectoryExist(string path)
        {
            return !string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// 移动目录内容到目标目录（合并，同名文件覆盖），然后删除源目录
        /// </summary>
        public static void MoveDir(string source, string target)
        {
            // Moving a folder onto itself would delete the only copy, so it is skipped.
            if (!System.IO.Directory.Exists(source) || Path.GetFullPath(source) == Path.GetFullPath(target))
                return;
            CopyDir(source, target);
            System.IO.Directory.Delete(source, true);
        }

        /// <summary>
        /// 复制目录内容到目标目录（合并，同名文件覆盖）
        /// </summary>
        public static void CopyDir(string source, string target)
        {
            if (!System.IO.Directory.Exists(source))
                return;
            System.IO.Directory.CreateDirectory(target);
            foreach (string file in System.IO.Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in System.IO.Directory.GetDirectories(source))
                CopyDir(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
