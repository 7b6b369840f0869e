namespace Brasator.FlowCore
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static class GlobalConfigs
    {
        /// <summary>
        /// 网站的绝对根地址（设置 GlobalConfigs:AbsoluteWebRootPath，如 https://oa.example.com；未设时为空串，地址为相对地址）
        /// </summary>
        public static string AbsoluteWebRootPath => (global::FlowCore.DbConfig.Configuration?["GlobalConfigs:AbsoluteWebRootPath"] ?? "").TrimEnd('/');
    }
}
