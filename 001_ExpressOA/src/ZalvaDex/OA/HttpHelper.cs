/*
 * Request helpers: the client address, the site base URL, directory creation and saving the first
 * file of an uploaded form.
 */
namespace ZalvaDex.OA
{
    /// <summary>
    /// 当前请求的地址、客户端地址与文件操作
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 客户端地址（有 X-Forwarded-For 时取其第一个，与登录记录的相同）
        /// </summary>
        public static string GetUserIp(HttpContext httpContext)
        {
            // Prefers the LoginManager service when it is registered; if it is absent or returns
            // null, this falls back to the socket address, then to an empty string.
            return httpContext.RequestServices.GetService<Brasator.FlowCore.LoginManager>()?.GetRealConnectIp(httpContext)
                ?? httpContext.Connection.RemoteIpAddress?.ToString() ?? "";
        }

        /// <summary>
        /// 网站地址：协议、主机与应用根路径，以 "/" 结尾（如 http://host/）；上传目录等相对路径接在其后
        /// </summary>
        public static string GetUrl(HttpRequest request)
        {
            return request.Scheme + "://" + request.Host + request.PathBase + "/";
        }

        /// <summary>
        /// 建立目录（已有时不变）
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 把本次请求上传的第一个文件存为 path；成功时为真
        /// </summary>
        public static bool CopyFile(string path)
        {
            HttpRequest request = new HttpContextAccessor().HttpContext?.Request;
            // Form is read only when HasFormContentType is true, because reading it on a non-form
            // request throws; only the first file is used.
            IFormFile file = request != null && request.HasFormContentType ? request.Form.Files.FirstOrDefault() : null;
            if (file == null)
            {
                return false;
            }
            try
            {
                // The parent folder is created first, and FileMode.Create overwrites any existing
                // file at path.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using FileStream stream = new FileStream(path, FileMode.Create);
                file.CopyTo(stream);
                return true;
            }
            catch (IOException)
            {
                // Only IOException becomes false; other exceptions, such as access denied,
                // propagate to the caller.
                return false;
            }
        }
    }
}
