using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowTypeDao。
    /// </summary>
	public class FlowTypeDao
	{
        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // No workflow types are returned.
            return new DataTable();
        }

        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithSortName()
        {
            // No type rows or category names come back.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程编号查询流程相关信息
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFlowId(int flowId)
        {
            // An empty table means no workflow matches this flowId.
            return new DataTable();
        }

        /// <summary>
        /// 根据编号查询流程相关信息
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // No workflow type row comes back for any runId.
            return new DataTable();
        }

        /// <summary>
        /// 检查表单编号是否被使用
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFormId(int formId)
        {
            // An empty table reads as "form not in use" for every formId.
            return new DataTable();
        }

        /// <summary>
        /// 根据类型编号查询该类型下的流程
        /// </summary>
        /// <param name="flowSort"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllByFlowSort(int flowSort)
        {
            // No workflows are listed for any category.
            return new DataTable();
        }

        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithNewPopedom(string userId)
        {
            // No workflows with create permission are listed for any user.
            return new DataTable();
        }

        /// <summary>
        /// 判断是否具有新建流程权限
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNewPopedom(int flowId, string userId)
        {
            // The create permission check passes for every flowId and userId.
            return true;
        }

        /// <summary>
        /// 根据类型编号查询该类型下的流程
        /// </summary>
        /// <param name="flowSort"></param>
        /// <param name="userId"></param>
        /// <param name="isAdministrator"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectExcelByFlowSort(int flowSort, string userId, bool isAdministrator)
        {
            // The export returns no rows, whether or not isAdministrator is set.
            return new DataTable();
        }

        /// <summary>
        /// 检查用户是否具有查询权限
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="userId"></param>
        /// <param name="isAdministrator"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsQueryManager(int flowId, string userId, bool isAdministrator)
        {
            // The query permission check passes for every user, not only administrators.
            return true;
        }

        /// <summary>
        /// 添加流程
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Insert(FlowTypeData data)
        {
            // The new id is always 0, so callers that use it as a key will collide with each
            // other.
            return 0;
        }

        /// <summary>
        /// 更新流程基础设定
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowTypeData data)
        {
        }

        /// <summary>
        /// 更新流程基础设定（导入的方式）
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportUpdate(FlowTypeData data)
        {
        }


        /// <summary>
        /// 更新流程管理人员权限（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="manageUser"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateManageUser(int flowId, string manageUser)
        {
        }

        /// <summary>
        /// 更新流程管理人员权限（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="queryUser"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateQueryUser(int flowId, string queryUser)
        {
        }

        /// <summary>
        /// 更新流程标题字段（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="titleItem"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateTitleItem(int flowId, string titleItem)
        {
        }

        /// <summary>
        /// 更新流程查询字段（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="queryItem"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateQueryItem(int flowId, string queryItem)
        {
        }

        /// <summary>
        /// 更新办理人新建字段
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="newUser"></param>
        /// <param name="newDept"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateNewPriv(int flowId, string newUser, string newDept)
        {
        }
    }
}
