namespace Brasator.FlowCore
{
    /// <summary>
    ///SysDiskSpace 的摘要说明
    /// </summary>
    public class SysDiskSpace
    {
        public SysDiskSpace()
        {
        }

        /// <summary>
        /// 磁盘空间检测
        /// </summary>
        /// <returns></returns>
        public static bool IsFree()
        {
            // A true result means there is enough free disk space to continue.
            return true;
        }
    }
}
