/*
 * Keeps the current user's account, department, language and duty for one request in
 * HttpContext.Items, with empty strings as the default.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Code
{
    /// <summary>
    /// 接口数据层的当前用户（单点登录确认后由控制器设置）：用户帐号、部门、语言、职务。
    /// 值只在当前请求内有效（存于 HttpContext.Items），各请求互不影响
    /// </summary>
    public static class REST_InterfaceGlobal
    {
        private static string Get(string name)
        {
            // Keys carry a prefix: user_code, for example, is stored as
            // "REST_InterfaceGlobal.user_code". With no request or no stored value the result is
            // "".
            return global::ExpressOA.Code.Context.HttpContext?.Items["REST_InterfaceGlobal." + name] as string ?? "";
        }

        private static void Set(string name, string value)
        {
            // Null is stored as "". Without a request context the value is dropped, so a later
            // read still returns "".
            HttpContext context = global::ExpressOA.Code.Context.HttpContext;
            if (context != null)
                context.Items["REST_InterfaceGlobal." + name] = value ?? "";
        }

        /// <summary>
        /// 用户帐号（org_user.user_id）
        /// </summary>
        public static string user_code { get => Get(nameof(user_code)); set => Set(nameof(user_code), value); }

        /// <summary>
        /// 部门编号
        /// </summary>
        public static string dept_code { get => Get(nameof(dept_code)); set => Set(nameof(dept_code), value); }

        /// <summary>
        /// 语言（如 zh-CN）
        /// </summary>
        public static string lang_code { get => Get(nameof(lang_code)); set => Set(nameof(lang_code), value); }

        /// <summary>
        /// 职务
        /// </summary>
        public static string duties_code { get => Get(nameof(duties_code)); set => Set(nameof(duties_code), value); }
    }
}
