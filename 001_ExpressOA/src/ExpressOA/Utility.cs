/*
 * Reports the application version, turns the license edition code from Documents.LicenseEdition
 * into feature switches, and deletes stored files. Codes "2" and "3" enable e-signature and the
 * business check. Code "4" enables e-signature, the ultimate check and PDF export. Any other
 * value, including an empty one, turns every switch off.
 */
using System.Reflection;
using ExpressOA.Base;

namespace ExpressOA
{
    /// <summary>
    /// 版本与功能开关（由授权记录决定，见 Documents.LicenseEdition；没有授权时全部关闭）
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// 应用的版本号
        /// </summary>
        public static string VersionNo
        {
            get
            {
                // The result is empty when the assembly carries no version.
                return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
            }
        }

        /// <summary>
        /// 含电子签章（商业版及以上）
        /// </summary>
        public static bool IsWithESignature()
        {
            // A code such as "1" returns false; only 2, 3 and 4 qualify.
            return Documents.LicenseEdition() is "2" or "3" or "4";
        }

        public static bool IsBusinessOrEnterpriseEdition()
        {
            return Documents.LicenseEdition() is "2" or "3";
        }

        public static bool IsPowerUltimate()
        {
            return Documents.LicenseEdition() == "4";
        }

        public static bool IsExportToPdfSupported()
        {
            return Documents.LicenseEdition() == "4";
        }

        /// <summary>
        /// 删除磁盘上的文件（存储目录之外的路径不删）；文件所在目录空了时一并删除
        /// </summary>
        public static void DeleteFile(HttpContext httpContext, string path)
        {
            // The path is made absolute before the prefix test, so ".." segments are resolved
            // first.
            string strFullPath = Path.GetFullPath(path ?? "");
            // The trailing separator keeps a sibling folder whose name merely begins with the
            // root's name from passing the prefix test.
            string strRoot = Path.GetFullPath(Brasator.FlowCore.WorkflowStorage.FlowFilesPath) + Path.DirectorySeparatorChar;
            if (!strFullPath.StartsWith(strRoot) || !File.Exists(strFullPath))
                return;
            File.Delete(strFullPath);
            // Only the file's own folder is removed when it becomes empty; parent folders stay.
            string strDir = Path.GetDirectoryName(strFullPath);
            if (Directory.Exists(strDir) && !Directory.EnumerateFileSystemEntries(strDir).Any())
                Directory.Delete(strDir);
        }
    }
}
