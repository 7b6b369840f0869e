/*
 * Splits a comma-separated id string such as ",1,5,1," into "1","5". Null gives an empty list,
 * blank and repeated entries are dropped, and first-seen order is kept.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 用户编号列表
    /// </summary>
    public static class UserExtend
    {
        /// <summary>
        /// 逗号分隔的用户编号（如 ",1,5,"）拆为各编号，去掉空项与重复项，保持原有顺序
        /// </summary>
        public static IEnumerable<string> GetReplaceUserIdToEnd(string strUserIds)
        {
            return (strUserIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
        }
    }
}
