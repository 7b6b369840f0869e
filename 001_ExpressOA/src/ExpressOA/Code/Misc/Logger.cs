/*
 * Writes every entry through SysLogger.Log with the current user's id, read from
 * Base.UserInfo.Current on each call. The event code is a letter plus the event number: D for
 * deletions, A for access, E for exceptions, e.g. addLogDelete(text, 7005) logs "D7005".
 * SaveLogException logs a bare "E", and addLogException joins message and detail with one space.
 */
using System.Data.Common;
using Brasator.FlowCore;

namespace ExpressOA.Code.Misc
{
    /// <summary>
    /// 操作与异常日志，写入系统日志表（org_log）
    /// </summary>
    public static class Logger
    {
        private static string UserId
        {
            get { return Base.UserInfo.Current.strUserID; }
        }

        /// <summary>
        /// 删除记录的日志
        /// </summary>
        public static void addLogDelete(string strDesc, int intEventId)
        {
            SysLogger.Log(UserId, "D" + intEventId, strDesc);
        }

        /// <summary>
        /// 访问（新增、修改）记录的日志
        /// </summary>
        public static void addLogAccess(string strDesc, int intEventId, DbCommand dbCommand)
        {
            SysLogger.Log(UserId, "A" + intEventId, strDesc);
        }

        /// <summary>
        /// 异常日志：提示与详细内容
        /// </summary>
        public static void addLogException(string strMessage, string strDetail, int intEventId)
        {
            SysLogger.Log(UserId, "E" + intEventId, strMessage + " " + strDetail);
        }

        /// <summary>
        /// 异常日志
        /// </summary>
        public static void SaveLogException(string strException)
        {
            SysLogger.Log(UserId, "E", strException);
        }
    }
}
