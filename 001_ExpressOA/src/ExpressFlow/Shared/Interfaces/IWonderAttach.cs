namespace ExpressFlow.Shared.Interfaces
{
    /// <summary>
    /// 表单的一个附件
    /// </summary>
    public interface IWonderAttach
    {
        /// <summary>
        /// 下载地址
        /// </summary>
        string DownloadUrl { get; }
    }
}
