namespace Belsalia.FlowCore
{
    /// <summary>
    /// 应用配置（appsettings.json 与环境变量），启动时由 DbConfig.Configure 传入
    /// </summary>
    public static class AppSettings
    {
        public static IConfiguration Configuration()
        {
            return global::FlowCore.DbConfig.Configuration;
        }
    }
}
