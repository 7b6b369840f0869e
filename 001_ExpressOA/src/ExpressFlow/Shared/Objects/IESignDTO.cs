using ExpressOA.Pages.users;

namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 提交的电子签章
    /// </summary>
    public interface IESignDTO
    {
        /// <summary>
        /// 签章图片（PNG）
        /// </summary>
        byte[] ImageData { get; }

        /// <summary>
        /// 附加信息（如位置）
        /// </summary>
        string Addition { get; }

        /// <summary>
        /// 签章的显示名称
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// 图片的 SHA-256（十六进制）
        /// </summary>
        string ShaHash { get; }

        /// <summary>
        /// 图片的 SM3（十六进制）
        /// </summary>
        string SM3Hash { get; }

        /// <summary>
        /// 签章人
        /// </summary>
        LoginUser Signer { get; }
    }
}
