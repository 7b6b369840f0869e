/*
 * Formats byte counts in steps of 1024 and gives the fixed attachment-id length.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 上传附件
    /// </summary>
    public class MyUpload
    {
        /// <summary>
        /// 格式化文件大小：B、KB、MB、GB
        /// </summary>
        public string FormatSize(long size)
        {
            if (size < 1024)
                return size + " B";
            // For example, 1536 gives "1.5 KB" and 2048 gives "2 KB"; formatting uses the current
            // culture.
            if (size < 1024 * 1024)
                return (size / 1024.0).ToString("0.#") + " KB";
            if (size < 1024L * 1024 * 1024)
                return (size / 1024.0 / 1024).ToString("0.#") + " MB";
            // GB keeps two decimals; the other units keep one.
            return (size / 1024.0 / 1024 / 1024).ToString("0.##") + " GB";
        }

        /// <summary>
        /// 附件编号的长度（附件表 attachment_id，32 位）
        /// </summary>
        public int GetAttachMaxLength()
        {
            return 32;
        }
    }
}
