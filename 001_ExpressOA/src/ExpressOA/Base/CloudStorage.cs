/*
 * Wraps the library's AmazonS3 client, which reads its own settings. It reports whether storage is
 * off, unreachable or usable, deletes objects by key, and builds keys from folder segments and a
 * file name. The size limits reuse the local attachment limits.
 */
using Brasator.FlowCore;

namespace ExpressOA.Base
{
    /// <summary>
    /// 对象存储（设置 CloudStorage:AmazonS3:*，经库的 AmazonS3）；站点设置 Storage 为 "1" 时页面使用
    /// </summary>
    public static class CloudStorage
    {
        /// <summary>
        /// 存储状态："1" 可用，"2" 已启用但连接不上，"0" 未启用
        /// </summary>
        public static string GetClientStatus()
        {
            AmazonS3 amazonS3 = new();
            if (!amazonS3.IsEnable)
            {
                return "0";
            }
            try
            {
                // Listing the empty prefix serves only as a connection test; any exception from it
                // means "2".
                amazonS3.PrefixHaveObjects("");
                return "1";
            }
            catch (Exception)
            {
                return "2";
            }
        }

        /// <summary>
        /// 单个文件的大小上限（字节），与本地附件相同
        /// </summary>
        public static long MaxLimit => CommonBusiness.AttachMaxSize;

        public static string MaxFileSize => CommonBusiness.AttachMaxSizeName;

        /// <summary>
        /// 对象名：目录名各段后接文件名
        /// </summary>
        private static string Key(string[] folders, string fileName)
        {
            // Slashes are trimmed from each folder and any path is stripped from the name:
            // ["files/","/abc"] with "sub/f.txt" gives "files/abc/f.txt".
            return string.Join("/", folders.Select(folder => folder.Trim('/')).Append(GetUploadFileName(fileName)));
        }

        /// <summary>
        /// 删除存储中的文件
        /// </summary>
        public static void DeleteFile(string[] folders, string fileName)
        {
            new AmazonS3().DeleteObject(Key(folders, fileName));
        }

        /// <summary>
        /// 上传后的文件名（去掉路径）
        /// </summary>
        public static string GetUploadFileName(string fileName)
        {
            return Path.GetFileName(fileName ?? "");
        }
    }
}
