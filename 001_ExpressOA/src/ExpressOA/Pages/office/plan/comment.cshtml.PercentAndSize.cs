/*
 * Renders a progress bar and reports the per-attachment size limit from the global system
 * settings, in bytes and in megabytes.
 */
namespace ExpressOA.Pages.office.plan
{
    /// <summary>
    /// 计划评论（页面的另一半）
    /// </summary>
    public partial class commentModel
    {
        /// <summary>
        /// 完成进度条
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            return Global.MakeProgressBar(completedPercent.ToString(), completedPercent == 100);
        }

        /// <summary>
        /// 一个附件的最大M数
        /// </summary>
        public string GetMaxAttachmentSize()
        {
            // Dividing by 1024.0 keeps the fraction, so 5242880 bytes gives 5 and 1572864 bytes
            // gives 1.5.
            return (GetLongAttachmentSize() / 1024.0 / 1024).ToString();
        }

        /// <summary>
        /// 一个附件的最大Byte数
        /// </summary>
        public long GetLongAttachmentSize()
        {
            return ExpressOA.Base.Sys.GetSys().fattachmaxsize;
        }
    }
}
