/*
 * Hides the list's indexer so out-of-range reads give default(T) instead of throwing; being new,
 * not override, it applies only through a WFItemList reference.
 */
namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单的一组值（按序号）：超出范围的序号给出缺省值（null）
    /// </summary>
    public class WFItemList<T> : List<T>
    {
        public new T this[int index] => index >= 0 && index < this.Count ? base[index] : default;
    }
}
