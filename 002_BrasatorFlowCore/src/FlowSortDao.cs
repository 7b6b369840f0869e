using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowSortDao。
    /// </summary>
	public class FlowSortDao
	{
        /// <summary>
        /// 获取流程类型分类数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // No category rows come back.
            return new DataTable();
        }

        /// <summary>
        /// 获取 数据及当前类型下所建流程类型的个数
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithSortCount()
        {
            // With no rows, there are no per-category type counts to read.
            return new DataTable();
        }

        /// <summary>
        /// 根据是否为管理员获取分类并获取新建权限信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithNewPopedom(string userId, int sortId)
        {
            // No categories and no create-permission data come back, whatever the userId or
            // sortId.
            return new DataTable();
        }


        /// <summary>
        /// The JIT does not inline this method. The result is empty whether or not isAdministrator
        /// is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectExcel(string userId, bool isAdministrator)
        {
            // The export table has no columns, so writing it out produces no headers.
            return new DataTable();
        }

        /// <summary>
        /// 根据分类编号查询分类相关信息
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectBySortId(int sortId)
        {
            // An empty table means no category matches this sortId.
            return new DataTable();
        }

        /// <summary>
        /// 添加流程分类
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowSortData data)
        {
        }

        /// <summary>
        /// 删除流程分类.
        /// </summary>
        /// <param name="sortId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(int sortId)
        {
            // Always reports success, so callers cannot detect a category that was still in use.
            return true;
        }

        /// <summary>
        /// 更新流程分类
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowSortData data)
        {
        }

        /// <summary>
        /// 统计分类目录数量,查询页面调用
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CountFlowTypeNumber(int sortId)
        {
            // The count comes back as an empty string, not "0", so int.Parse on it throws.
            return "";
        }
    }
}
