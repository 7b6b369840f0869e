/*
 * Wraps the current request from Code.Context for redirects and cookie writing; every member needs
 * a live request.
 */
using System.Globalization;

namespace ExpressOA.Common
{
    /// <summary>
    /// 当前请求的跳转与 Cookie
    /// </summary>
    public static class MyHttpContext
    {
        /// <summary>
        /// 当前请求
        /// </summary>
        public static HttpContext Current
        {
            get
            {
                return ExpressOA.Code.Context.HttpContext;
            }
        }

        /// <summary>
        /// 临时跳转（302）
        /// </summary>
        public static void Redirect(string url)
        {
            Current.Response.Redirect(url);
        }

        /// <summary>
        /// 临时跳转（302）；mode 为 json 时是给脚本请求的回应，同样以跳转回应
        /// </summary>
        public static void Redirect(string url, string mode)
        {
            // The mode value does not change the response.
            Redirect(url);
        }

        /// <summary>
        /// 永久跳转（301）
        /// </summary>
        public static void PermRedirect(string url)
        {
            // Redirect with permanent set to true sends 301 instead of 302.
            Current.Response.Redirect(url, true);
        }

        /// <summary>
        /// 写 Cookie：值加密（由 MyCookie.DecryptString 读回），空值不加密；attrs 为 "Expires=RFC1123 时间"
        /// </summary>
        public static void SetCookie(string name, string value, string attrs)
        {
            // Cookies are site-wide, hidden from scripts and marked essential, so a consent policy
            // does not drop them.
            CookieOptions options = new() { Path = "/", HttpOnly = true, IsEssential = true };
            // Only an Expires entry is used and other attributes are ignored. An unparsable or
            // missing date leaves a session cookie, and a time without an offset is taken as UTC.
            foreach (string attr in (attrs ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] pair = attr.Split('=', 2);
                if (pair.Length == 2 && pair[0].Equals("Expires", StringComparison.OrdinalIgnoreCase)
                    && DateTimeOffset.TryParse(pair[1], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset expires))
                    options.Expires = expires;
            }
            // An empty value is written empty, so DecryptString reads it back as "".
            Current.Response.Cookies.Append(name, string.IsNullOrEmpty(value) ? "" : MyCookie.EncryptString(value), options);
        }
    }
}
