namespace ExpressFlow.Data
{
    /// <summary>
    /// MDDatabase 查询的条件：按编号查找、按编号排序
    /// </summary>
    public class MDQuery
    {
        /// <summary>
        /// 要找的编号（null 为全部）
        /// </summary>
        public object Id { get; private set; }

        /// <summary>
        /// 按编号排序
        /// </summary>
        public bool IsOrderById { get; private set; }

        public MDQuery WhereId(object id)
        {
            Id = id;
            return this;
        }

        public MDQuery OrderById()
        {
            IsOrderById = true;
            return this;
        }
    }
}
