/*
 * Gives the older pages static access to their runtime. One DBData and one MailService are each
 * built once and shared by every caller. The current request, its configuration, the OS check and
 * the attachment and temp directories are read afresh on every access.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA.Code
{
    /// <summary>
    /// 旧版页面使用的运行环境：数据库、邮件服务、配置、当前请求与存储目录
    /// </summary>
    public static class Context
    {
        /// <summary>
        /// 数据库访问
        /// </summary>
        public static DBData DBData { get; } = new DBData();

        /// <summary>
        /// 邮件服务
        /// </summary>
        public static MailService MailService { get; } = new MailService();

        /// <summary>
        /// 当前请求（须在启动时注册 IHttpContextAccessor）
        /// </summary>
        public static HttpContext HttpContext
        {
            get
            {
                // A new accessor per read still sees the current request, because
                // HttpContextAccessor keeps the context in async-local storage that all instances
                // share; outside a request this is null.
                return new HttpContextAccessor().HttpContext;
            }
        }

        /// <summary>
        /// 应用配置
        /// </summary>
        public static IConfiguration Configuration
        {
            get
            {
                // Null outside a request, because HttpContext is null then.
                return HttpContext?.RequestServices.GetService<IConfiguration>();
            }
        }

        /// <summary>
        /// 是否运行于 Unix 类系统
        /// </summary>
        public static bool RunningOnUnix
        {
            get
            {
                return !OperatingSystem.IsWindows();
            }
        }

        /// <summary>
        /// 附件存储目录
        /// </summary>
        public static string StoragePath
        {
            get
            {
                return OfficeStorage.OfficeFilesPath;
            }
        }

        /// <summary>
        /// 临时文件目录
        /// </summary>
        public static string TempPath
        {
            get
            {
                return Path.GetTempPath();
            }
        }
    }
}
