using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRuleDao。
    /// </summary>
	public class FlowRuleDao
	{
        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // All delegation rules are requested, but the table always comes back with no rows.
            return new DataTable();
        }

        /// <summary>
        /// 添加流程转交规则
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowRuleData data)
        {
        }

        /// <summary>
        /// 更新流程转交规则
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowRuleData data)
        {
        }

        /// <summary>
        /// 根据授权规则编号,授权人获取信息
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRuleId(int ruleId, string userId)
        {
            // An empty table here means no rule matches this ruleId and userId pair.
            return new DataTable();
        }

        /// <summary>
        /// 根据授权规则编号,授权人 删除信息
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="userId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteByUserId(int ruleId, string userId)
        {
        }

        /// <summary>
        /// 删除流程转交规则
        /// </summary>
        /// <param name="ruleId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(int ruleId)
        {
        }

        /// <summary>
        /// 分页查询转出规则
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFrom(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // With no rows, a caller reading a total count when isCountNumber is true has no value
            // to read.
            return new DataTable();
        }

        /// <summary>
        /// 分页查询转出规则（PostgreSQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFromPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The PostgreSQL variant returns the same empty result as SelectPagedFrom, so
            // switching database type does not change what callers see.
            return new DataTable();
        }

        /// <summary>
        /// 分页查询转出规则（MySQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFromMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The MySQL variant returns the same empty result as the other two outgoing-rule
            // pagers.
            return new DataTable();
        }

        /// <summary>
        /// 分页查询转入规则
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedTo(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Incoming rules come back as an empty table for every pageSize and pageIndex,
            // including zero.
            return new DataTable();
        }

        /// <summary>
        /// 分页查询转入规则（PostgreSQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedToPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The PostgreSQL variant matches SelectPagedTo, with no rows and no columns.
            return new DataTable();
        }

        /// <summary>
        /// 分页查询转入规则（MySQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedToMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The MySQL variant matches SelectPagedTo, with no rows and no columns.
            return new DataTable();
        }

        /// <summary>
        /// 查询是否存在转出规则
        /// </summary>
        /// <param name="userId">委托人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRuleFrom(string userId)
        {
            // An empty table means no outgoing rule exists for this delegator.
            return new DataTable();
        }

        /// <summary>
        /// 查询是否存在转入规则
        /// </summary>
        /// <param name="userId">被委托人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRuleTo(string userId)
        {
            // An empty table means no incoming rule exists for this delegate.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程及传阅编号查询witch规则编号
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RuleToId(long runId, string userId)
        {
            // An empty string, not null, is returned for every runId and userId.
            return "";
        }
    }
}
