/*
 * Saves one uploaded file, size-checked against intMaxBytes, into a directory created on demand,
 * keeping only the file-name part of strFileName.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA.Code
{
    /// <summary>
    /// 上传文件
    /// </summary>
    public static class _Utils
    {
        /// <summary>
        /// 把上传的文件存入目录 strDirectory（同名时改名），返回存入的文件名（相对该目录）；
        /// 失败时返回以 _Consts.Error 开头的说明
        /// </summary>
        public static string UploadFiles(IFormFile file, string strDirectory, string strFileName, int intMaxBytes)
        {
            if (file == null || file.Length == 0)
            {
                return _Consts.Error + "no file was uploaded";
            }
            if (file.Length > intMaxBytes)
            {
                return _Consts.Error + "the file is larger than " + intMaxBytes + " bytes";
            }
            // GetUniqueFileName picks a free name on collision; CreateNew then throws rather than
            // overwrite if the name is taken in the meantime.
            string strPath = OfficeStorage.GetUniqueFileName(Path.Combine(Directory.CreateDirectory(strDirectory).FullName, Path.GetFileName(strFileName)));
            using (FileStream stream = new FileStream(strPath, FileMode.CreateNew))
            {
                file.CopyTo(stream);
            }
            // Only the final name is returned, which may differ from the requested one.
            return Path.GetFileName(strPath);
        }
    }
}
