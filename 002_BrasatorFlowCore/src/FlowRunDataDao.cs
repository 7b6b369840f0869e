using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRunDataDao。
    /// </summary>
	public class FlowRunDataDao
	{
        /// <summary>
        /// 根据运行编号获取表单数据
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="hsbRunData"></param>
        /// <param name="dtbRunData"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SelectDataByRunId(long runId, ref System.Collections.Hashtable hsbRunData, ref System.Data.DataTable dtbRunData)
        {
        }

        /// <summary>
        /// 根据运行编号获取表单数据
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // The form data table is empty and has no columns.
            return new DataTable();
        }

        /// <summary>
        /// 提取数据(流程条件)
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItemData( long runId , string itemId )
        {
            // Condition evaluation gets an empty string for every itemId, which it must not take
            // for a real value.
            return "";
        }
    }
}
