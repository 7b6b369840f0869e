/*
 * Holds the signature image's SHA-256 and SM3 hex hashes for the operation log.
 */
namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 操作日志的附加信息：签章图片的哈希
    /// </summary>
    public class OtherInfo
    {
        public string sha_hash { get; set; }

        public string sm3_hash { get; set; }
    }
}
