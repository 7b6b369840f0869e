/*
 * Holds process-wide settings read through static members. The connection string and the storage
 * mode come from FlowCore.DbConfig, the current user's gid from the ambient HttpContext, and the
 * upload path from the working directory. The public bool and string fields are shared by every
 * request and can be changed by any caller.
 */
using ZalvaDex.Common;

namespace ZalvaDex
{
    /// <summary>
    /// 全局设置：数据库连接、版本开关、当前用户与上传目录
    /// </summary>
    public static class GVariable
    {
        /// <summary>
        /// 应用数据库连接字符串
        /// </summary>
        public static string strOaDbConnection
        {
            get { return global::FlowCore.DbConfig.ConnectionString; }
        }

        /// <summary>
        /// 是否移动版
        /// </summary>
        public static bool blnMobileVersion = false;

        /// <summary>
        /// 是否已授权使用内容管理
        /// </summary>
        public static bool blnEipEnabledApp = true;

        /// <summary>
        /// 是否不检查类别权限即可查看
        /// </summary>
        public static bool blnEipSubtypeView = false;

        /// <summary>
        /// 当前用户的 gid（用户编号）：登录用户
        /// </summary>
        public static string CurUserGid
        {
            get
            {
                HttpContext httpContext = ExpressOA.Code.Context.HttpContext;
                // Yields an empty string, not null, when there is no current request or the
                // identity has no name.
                return httpContext?.User.Identity?.Name ?? "";
            }
        }

        /// <summary>
        /// 本地上传目录（文章类别的图片在其下的 {类别}/files/）
        /// </summary>
        public static string UploadFilePath
        {
            // Worked out on each read from the current working directory; the trailing slash lets
            // callers append a subtype folder directly.
            get { return Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "cms", "subtype") + "/"; }
        }

        /// <summary>
        /// 应用所在的虚拟目录
        /// </summary>
        public static string AppDomainName = "";

        /// <summary>
        /// 文件存储方式：启用 S3 兼容存储时为对象存储，否则为本地目录
        /// </summary>
        public static emStorageType strStorageType
        {
            get
            {
                // Only the value "true", in any letter case, selects object storage; a missing
                // configuration or key falls back to Local.
                return string.Equals(global::FlowCore.DbConfig.Configuration?["CloudStorage:S3Compatible:Enable"], "true", StringComparison.OrdinalIgnoreCase)
                    ? emStorageType.Aliyun : emStorageType.Local;
            }
        }
    }
}
