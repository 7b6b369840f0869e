/*
 * Supplies the two folders used by archiving and signing: a temporary folder for each user under
 * storage, and the archive folder taken from configuration.
 */
using Brasator.FlowCore.Office;
using ExpressOA.Code;
using Microsoft.Extensions.Options;

namespace ExpressOA
{
    /// <summary>
    /// 归档、签名用的目录
    /// </summary>
    public static class SimDiySet
    {
        /// <summary>
        /// 当前用户的临时目录（存储目录下 temp/flow_用户编号，以分隔符结尾，已建好）
        /// </summary>
        public static string CommonTempPath()
        {
            // Users are kept apart by identity name; requests without a name share the "flow_0"
            // folder.
            string path = OfficeStorage.GetTempPath("flow_" + (Context.HttpContext?.User?.Identity?.Name ?? "0"));
            Directory.CreateDirectory(path);
            // The trailing separator lets callers append file names directly.
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 归档目录（BsafOption.UserPdfPath）
        /// </summary>
        public static string UserPdfPath()
        {
            // Reading through IOptionsMonitor picks up a changed configuration on the next call.
            return exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath;
        }
    }
}
