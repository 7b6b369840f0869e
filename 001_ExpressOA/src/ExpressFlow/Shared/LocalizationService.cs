namespace ExpressFlow.Shared
{
    /// <summary>
    /// 公开表单验证方式的提示文字（没有多语言资源，显示其键）
    /// </summary>
    public static class LocalizationService
    {
        /// <summary>
        /// 不需要密码
        /// </summary>
        public static string btnW0007 => nameof(btnW0007);

        /// <summary>
        /// 没有设密码
        /// </summary>
        public static string btnW0008 => nameof(btnW0008);

        /// <summary>
        /// 密码强度不够
        /// </summary>
        public static string btnW0009 => nameof(btnW0009);
    }
}
