namespace ExpressBase.Common
{
    /// <summary>
    /// 数据值扩展
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 数据库空值为 null，其余原样返回
        /// </summary>
        public static object GetValue(this object objValue)
        {
            return objValue == DBNull.Value ? null : objValue;
        }
    }
}
