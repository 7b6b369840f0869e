/*
 * Picks the first flow category, paired with a sort type given by the caller, through the
 * request's FlowContext.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 流程分类
    /// </summary>
    public static class FlowTaskService
    {
        /// <summary>
        /// 第一个流程分类（编号最小），连同给出的分类级别；没有分类时 SortId 为 0
        /// </summary>
        public static FlowSortItem SortFlowItem(int intSortType)
        {
            // SortId is nullable, so with no categories FirstOrDefault gives null and the item
            // gets 0; Sorttype is passed through unchanged.
            return new FlowSortItem
            {
                SortId = DB._FlowContext.flowsorts.OrderBy(sort => sort.SortId).Select(sort => sort.SortId).FirstOrDefault() ?? 0,
                Sorttype = intSortType
            };
        }
    }

    public class FlowSortItem
    {
        public int SortId { get; set; }
        public int Sorttype { get; set; }
    }
}
