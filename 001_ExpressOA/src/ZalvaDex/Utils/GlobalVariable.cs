namespace ZalvaDex.Utils
{
    /// <summary>
    /// 全局常量
    /// </summary>
    public static class GlobalVariable
    {
        /// <summary>
        /// 系统创始人（系统管理员）的 gid
        /// </summary>
        public static string DefaultFounder = "1";
    }
}
