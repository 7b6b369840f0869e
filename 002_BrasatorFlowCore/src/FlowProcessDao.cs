using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowProcessDao。
    /// </summary>
	public class FlowProcessDao
	{
        /// <summary>
        /// 获取流程实例的信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRunInfo(long runId, int prcsId)
        {
            // Each call returns a new, empty DataTable with no columns, so callers must check
            // Rows.Count before reading any row.
            return new DataTable();
        }

        /// <summary>
        /// 获取流程实例的信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="flowPrcs"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectDesignInfo(long runId, int flowPrcs)
        {
            // Same empty-table result as SelectRunInfo. Reading Rows[0] without a count check
            // throws.
            return new DataTable();
        }

        /// <summary>
        /// 根据进程编号获取相关信息
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectById(int processId)
        {
            // Any processId, including zero or negative, yields an empty table.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程编号查询起始步骤
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFlowId(int flowId)
        {
            // An empty table means no start step was found for this flowId, so callers need a
            // fallback.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程编号查询步骤编号最小的
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectFirstByFlowId(int flowId)
        {
            // No row comes back here, so there is no smallest step number to read.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程流水编号查询步骤
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // The table is new on every call, so callers may add columns or rows without affecting
            // other callers.
            return new DataTable();
        }

        /// <summary>
        /// 添加流程进程。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowProcessData data)
        {
        }

        /// <summary>
        /// 添加流程进程。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertWithOpenForms(FlowProcessData data)
        {
        }

        /// <summary>
        /// 根据进程编号删除数据
        /// </summary>
        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(int processId)
        {
        }

        /// <summary>
        /// 更新步骤基本属性
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBase(FlowProcessData data)
        {
        }

        /// <summary>
        /// 更新步骤基本属性
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBaseWithOpenForms(FlowProcessData data)
        {
        }


        /// <summary>
        /// 更新步骤操作权限。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPrcsItemPriv(FlowProcessData data)
        {
        }

        /// <summary>
        /// 更新自动选人列表
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAutoItem(FlowProcessData data)
        {
        }

        /// <summary>
        /// 更新步骤中主办/经办人及监控人
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPrcsUser(FlowProcessData data)
        {
        }

        /// <summary>
        /// 更新步骤中可选会签字段
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetHiddenItem(FlowProcessData data)
        {
        }

        /// <summary>
        /// 更新步骤中转条件
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCondition(FlowProcessData data)
        {
        }

        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ByUser(int processId)
        {
            // The attribute stops the JIT from inlining this method. The result is an empty table,
            // so it lists no users.
            return new DataTable();
        }

        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ByDept(int processId)
        {
            // No department rows come back for any processId.
            return new DataTable();
        }
        /// <summary>
        /// 获取流程实例中，必经步骤的人员信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSet AutoUser(long runId, int prcsId)
        {
            // The DataSet holds no tables, so Tables[0] throws. Check Tables.Count first.
            return new DataSet();
        }

        /// <summary>
        /// 获取流程实例步骤名称
        /// </summary>
        /// <param name="runPrcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPrcsNameByRunPrcsId(long runPrcsId)
        {
            // Every runPrcsId gives an empty string, never null, so string operations on the
            // result need no null guard.
            return "";
        }

        /// <summary>
        /// 记录流程设计器中节点位置
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="setLeft"></param>
        /// <param name="setTop"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SavePosition(int processId, int setLeft, int setTop)
        {
        }
    }
}
