namespace Brasator.FlowCore
{
    /// <summary>
    /// 流程分类数据
    /// </summary>
    public class FlowSortData
    {
        /// <summary>
        /// 分类编号
        /// </summary>
        public int SortId { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string SortName { get; set; }
    }
}
