/*
 * Stores and looks up hand-over rules in org_flow_rule. Each rule maps a delegating user (user_id)
 * to a receiving user (to_id), optionally for one flow and within a begin/end date window. Reads
 * share the Names select, which adds both users' names and the flow name through left joins. The
 * paged lists for either side of a rule all funnel into the private SelectPaged pair, which picks
 * the row-limiting syntax. RuleToId is the runtime lookup: it returns the lowest-numbered rule
 * that is in force now for the user and the run's flow, or an empty string.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRuleDao。
    /// </summary>
	public class FlowRuleDao
	{
        /// <summary>
        /// The left joins keep rules whose users or flow are missing, with the name columns left
        /// NULL. The rule columns hold user ids as text, so org_user.id is cast with ::text before
        /// comparing.
        /// </summary>
        private const string Names = "SELECT r.*, u.user_name, p.user_name AS to_name, t.flow_name FROM org_flow_rule r LEFT JOIN org_user u ON u.id::text = r.user_id"
            + " LEFT JOIN org_user p ON p.id::text = r.to_id LEFT JOIN org_flow_type t ON t.flow_id = r.flow_id";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// null becomes DBNull.Value, since a parameter with a null Value counts as not supplied.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// FlowId and the two dates are typed explicitly (Int, DateTime2), so a null still reaches
        /// the database with a column type; a null rule_id, user_id or to_id becomes an untyped
        /// DBNull.
        /// </summary>
        private static SqlParameter[] Params(FlowRuleData data)
        {
            return new[]
            {
                Param("@rule_id", data.RuleId), new SqlParameter("@flow_id", SqlDbType.Int) { Value = (object)data.FlowId ?? DBNull.Value }, Param("@user_id", data.UserId), Param("@to_id", data.ToId),
                new SqlParameter("@begin_date", SqlDbType.DateTime2) { Value = (object)data.BeginDate ?? DBNull.Value },
                new SqlParameter("@end_date", SqlDbType.DateTime2) { Value = (object)data.EndDate ?? DBNull.Value }
            };
        }

        /// <summary>
        /// 分页查询规则：column 为 user_id（转出）或 to_id（转入）；isCountNumber 时只返回总数
        /// </summary>
        private static DataTable SelectPaged(string column, string limit, long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The count branch ignores paging and returns one row with a single total column for
            // the chosen side of the rule.
            if (isCountNumber)
            {
                return Query("SELECT count(*) AS total FROM org_flow_rule WHERE " + column + " = @user_id", Param("@user_id", userId));
            }
            // column and limit are spliced into the text; the callers in this class pass only
            // "user_id" or "to_id" and the two fixed limit clauses. The offset skips whole pages:
            // pageSize 20 and pageIndex 3 give offset 40, while pageIndex 0 and 1 both give 0.
            // rule_id DESC puts the newest rules first.
            return Query(Names + " WHERE r." + column + " = @user_id ORDER BY r.rule_id DESC " + limit,
                Param("@user_id", userId), Param("@limit", pageSize), Param("@offset", Math.Max(pageIndex - 1, 0) * pageSize));
        }

        private static DataTable SelectPaged(string column, long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // SqlServer gets OFFSET…FETCH, which needs the ORDER BY that SelectPaged always places
            // before it; any other configured database gets LIMIT…OFFSET.
            return DbConfig.GetDbDataType() == DbDataType.SqlServer
                ? SelectPaged(column, "OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", pageSize, pageIndex, isCountNumber, userId)
                : SelectPaged(column, "LIMIT @limit OFFSET @offset", pageSize, pageIndex, isCountNumber, userId);
        }
        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // Every rule, with no filter or paging, newest first.
            return Query(Names + " ORDER BY r.rule_id DESC");
        }

        /// <summary>
        /// 添加流程转交规则
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowRuleData data)
        {
            // rule_id is not supplied, and nothing returns the new key to the caller.
            Execute("INSERT INTO org_flow_rule (flow_id, user_id, to_id, begin_date, end_date) VALUES (@flow_id, @user_id, @to_id, @begin_date, @end_date)", Params(data));
        }

        /// <summary>
        /// 更新流程转交规则
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowRuleData data)
        {
            // Every rule field is overwritten from data, so a null FlowId or date clears that
            // limit on the rule.
            Execute("UPDATE org_flow_rule SET flow_id = @flow_id, user_id = @user_id, to_id = @to_id, begin_date = @begin_date, end_date = @end_date WHERE rule_id = @rule_id",
                Params(data));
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
            // Both the id and the delegating user must match, so another user's rule yields an
            // empty table.
            return Query(Names + " WHERE r.rule_id = @rule_id AND r.user_id = @user_id", Param("@rule_id", ruleId), Param("@user_id", userId));
        }

        /// <summary>
        /// 根据授权规则编号,授权人 删除信息
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="userId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteByUserId(int ruleId, string userId)
        {
            // A rule owned by another user_id is left in place, with no error raised.
            Execute("DELETE FROM org_flow_rule WHERE rule_id = @rule_id AND user_id = @user_id", Param("@rule_id", ruleId), Param("@user_id", userId));
        }

        /// <summary>
        /// 删除流程转交规则
        /// </summary>
        /// <param name="ruleId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(int ruleId)
        {
            // Deletes by id alone, whoever owns the rule.
            Execute("DELETE FROM org_flow_rule WHERE rule_id = @rule_id", Param("@rule_id", ruleId));
        }

        /// <summary>
        /// 分页查询转出规则
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFrom(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Follows the database type configured in DbConfig.
            return SelectPaged("user_id", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 分页查询转出规则（PostgreSQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFromPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Always uses LIMIT…OFFSET, whatever DbConfig says.
            return SelectPaged("user_id", "LIMIT @limit OFFSET @offset", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 分页查询转出规则（MySQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedFromMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Identical to the PostgreSQL variant: LIMIT…OFFSET regardless of configuration.
            return SelectPaged("user_id", "LIMIT @limit OFFSET @offset", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 分页查询转入规则
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedTo(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Same paging as SelectPagedFrom, but filters on the receiving side (to_id).
            return SelectPaged("to_id", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 分页查询转入规则（PostgreSQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedToPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Always uses LIMIT…OFFSET on to_id, whatever DbConfig says.
            return SelectPaged("to_id", "LIMIT @limit OFFSET @offset", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 分页查询转入规则（MySQL版）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedToMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Identical to the PostgreSQL variant for to_id.
            return SelectPaged("to_id", "LIMIT @limit OFFSET @offset", pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// 查询是否存在转出规则
        /// </summary>
        /// <param name="userId">委托人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRuleFrom(string userId)
        {
            // Every rule where the user delegates, oldest first, without checking the dates; an
            // empty table means there are none.
            return Query(Names + " WHERE r.user_id = @user_id ORDER BY r.rule_id", Param("@user_id", userId));
        }

        /// <summary>
        /// 查询是否存在转入规则
        /// </summary>
        /// <param name="userId">被委托人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRuleTo(string userId)
        {
            // Same as SelectRuleFrom but matched on to_id, so the user is the receiver.
            return Query(Names + " WHERE r.to_id = @user_id ORDER BY r.rule_id", Param("@user_id", userId));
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
            // 该用户此刻对该工作所属流程生效的规则（不限流程的规则也适用）
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT r.rule_id FROM org_flow_rule r JOIN org_flow_run w ON w.run_id = @run_id WHERE r.user_id = @user_id AND (r.flow_id IS NULL OR r.flow_id = 0 OR r.flow_id = w.flow_id)"
                + " AND (r.begin_date IS NULL OR r.begin_date <= now()) AND (r.end_date IS NULL OR r.end_date >= now()) ORDER BY r.rule_id LIMIT 1",
                Param("@run_id", runId), Param("@user_id", userId))) ?? "";
        }
    }
}
