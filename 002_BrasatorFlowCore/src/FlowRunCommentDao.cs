using System.Data;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRunCommentDao。
    /// </summary>
	public class FlowRunCommentDao
	{
        /// <summary>
        /// 根据流程编号与进制步骤编号查询相应的会签内容
        /// </summary>
        /// <param name="runId">流程编号</param>
        /// <param name="prcsId">当前流程步骤号</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetInfoByRunIdPrcsId( long runId , int prcsId )
        {
            // No countersign rows come back for any runId and prcsId pair.
            return new DataTable();
        }

        /// <summary>
        /// 获取流程编号下所有会签内容
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId( long runId )
        {
            // The table has no rows, so iterating over it runs zero times.
            return new DataTable();
        }

        /// <summary>
        /// 获取流程编号下当前步骤相关信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectCurrentPrcs(long runId, int prcsId, string userId)
        {
            // Callers must treat the empty table as having no current-step data for this user.
            return new DataTable();
        }

        /// <summary>
        /// 根据会签编号，插入或更新会签内容
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertOrUpdateCommentContent(FlowRunCommentData data)
        {
        }

        /// <summary>
        /// 根据会签编号，插入或更新附件项
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertOrUpdateAttachmentId(FlowRunCommentData data)
        {
        }
    }
}
