/*
 * Maps an extension to a MIME type through the ASP.NET Core extension table. "file" is prefixed
 * because the provider takes a file path; for example, ".png" is looked up as "file.png".
 */
using Microsoft.AspNetCore.StaticFiles;

namespace ExpressOA.Code
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class _Tools
    {
        /// <summary>
        /// 扩展名（如 .png）的文件类型（MIME，如 image/png）；不认识的为 application/octet-stream
        /// </summary>
        public static string getFileType(string strExt)
        {
            return new FileExtensionContentTypeProvider().TryGetContentType("file" + strExt, out string strType) ? strType : "application/octet-stream";
        }
    }
}
