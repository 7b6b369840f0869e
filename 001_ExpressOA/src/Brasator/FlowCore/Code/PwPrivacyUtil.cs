/*
 * Supplies an empty decryption-settings object because no stored personal field here is encrypted;
 * each call returns a new empty instance.
 */
namespace Brasator.FlowCore.Code
{
    /// <summary>
    /// 个人信息解密设置。本程序不对个人信息字段加密，没有需要的解密信息；调用方取得后不使用
    /// </summary>
    public class PwPrivacyUtil
    {
        /// <summary>
        /// 解密信息（本程序没有加密的个人信息字段）
        /// </summary>
        public class DecryptInfos
        {
        }

        public static DecryptInfos GetDecryptInfos()
        {
            return new DecryptInfos();
        }
    }
}
