using Brasator.FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA
{
    /// <summary>
    /// 操作日志（表 org_log，经 SysLogger）
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        public Log(long userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// 记一条日志：类型为模块名，内容为 "操作: 说明"；日志记用户的登录名
        /// </summary>
        /// <param name="module">模块（如 "公告"）</param>
        /// <param name="action">操作（如 "删除"）</param>
        /// <param name="text">说明</param>
        public void Add(string module, string action, string text)
        {
            object loginId = Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT user_id FROM org_user WHERE id = @id", new SqlParameter("@id", _userId));
            SysLogger.Log(Convert.ToString(loginId), module, action + ": " + text);
        }

        /// <summary>
        /// 记一条调试日志（类型 Debug，用户为当前登录名）
        /// </summary>
        public static void Debug(string text)
        {
            SysLogger.Log(CurrentLoginId(), "Debug", text);
        }

        /// <summary>
        /// 记一条错误日志（类型 Error，用户为当前登录名）
        /// </summary>
        public static void Error(string text)
        {
            SysLogger.Log(CurrentLoginId(), "Error", text);
        }

        /// <summary>
        /// 当前请求的登录名（未登录时为 null）
        /// </summary>
        private static string CurrentLoginId()
        {
            return ExpressOA.Code.Context.HttpContext?.User?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
        }
    }
}
